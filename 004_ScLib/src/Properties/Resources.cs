/*
 * Supplies the product name as a fixed text for this library.
 */
namespace braraVia.Properties
{
	internal class Resources
	{
		internal static string ProductName
		{
			get
			{
				return "StadtCAD";
			}
		}
	}
}
