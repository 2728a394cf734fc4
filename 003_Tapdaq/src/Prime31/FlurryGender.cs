/*
 * Gives gender values in the Prime31 namespace, with Unknown last at 2.
 */
namespace Prime31
{
	public enum FlurryGender
	{
		Male,
		Female,
		Unknown
	}
}
