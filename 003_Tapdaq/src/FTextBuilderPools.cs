/// <summary>
/// Shared static pools that hand out and take back letter quads, quad groups and quad lines.
/// </summary>
public class FTextBuilderPools {
	public FTextBuilderPools() {}
	
	public static FMemoryPoolSimpleLetterQuad FLetterQuadPool = new FMemoryPoolSimpleLetterQuad();
	public static FMemoryPoolSimpleLetterQuadGroup FLetterQuadGroupPool = new FMemoryPoolSimpleLetterQuadGroup();
	public static FMemoryPoolSimpleLetterQuadLine FLetterQuadLinePool = new FMemoryPoolSimpleLetterQuadLine();
}
