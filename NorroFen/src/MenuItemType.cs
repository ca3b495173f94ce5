/*
 * Four kinds of menu item; Root is 0, the default value.
 */
namespace NorroFen
{
	public enum MenuItemType
	{
		Root,
		Item,
		Setting,
		Hide
	};
}
