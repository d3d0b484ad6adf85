/*
 * Classifies a buffer by its first three bytes. The first byte picks a case, which then tests the
 * second byte and sometimes the third. Any other first byte returns false.
 */
namespace belreren.Extensions
{
	public static class ImageEx
	{
		public static bool IsKnownImage(byte b1, byte b2, byte b3)
		{
			switch (b1)
			{
				case 66:
					{
						return b2 == 77;
					}
				case 137:
					{
						return b2 == 80 && b3 == 78;
					}
				case 255:
					{
						return b2 == 217 || (b2 == 216 && b3 == 255);
					}
				case 71:
					{
						return b2 == 73 && b3 == 70;
					}
				case 73:
					{
						return b2 == 73 && b3 == 42;
					}
				case 77:
					{
						return b2 == 77 && (b3 == 0 || b3 == 42);
					}
				default:
					{
						return false;
					}
			}
		}
	}
}
