/// <summary>
/// Names four material color slots: main, specular, emission and reflection.
/// </summary>
public enum GoMaterialColorType
{
    Color,
    SpecColor,
    Emission,
    ReflectColor
}
