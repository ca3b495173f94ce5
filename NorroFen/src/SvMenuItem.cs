/*
 * Holds a tree node for a menu: a text, identifier and type, plus an ordered list of child entries
 * and which child has focus. Children are rebuilt with a mark-and-sweep pass. AddBegin unmarks
 * every child, AddChild or AddChildFirst adds new ones or re-marks existing ones by id, and AddEnd
 * drops the unmarked ones and restores focus. Focus is kept both as an id (focusMenuId) and as
 * indices, so it can be found again after children are added or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorroFen
{
    public class SvMenuItem
    {
        public string menuText;                                                         // The text to display for this menu item.
        public MenuId menuId;                                                           // Menu identifier.
        /// <summary>
        /// Starts true so a newly created child survives the AddEnd that closes the pass in which
        /// it was added.
        /// </summary>
        private bool itemUpdated = true;
        public MenuItemType itemType;            // Type of menu entry to create.
        /// <summary>
        /// Id of the focused child; AddEnd refocuses on it, so focus follows the item rather than
        /// its position.
        /// </summary>
        public MenuId focusMenuId;
        public int selectedMenuIndex;
        /// <summary>
        /// Target index that MenuUp and MenuDown move to, kept apart from selectedMenuIndex, which
        /// in this class only FocusOnMenu sets.
        /// </summary>
        public int nextMenuIndex;
        public string helpText;
        public List<SvMenuItem> childMenuItems = new List<SvMenuItem>();

        public SvMenuItem()
        {
            menuText = "";
            menuId = MenuId.Empty;
        }

        public SvMenuItem(string menuText, MenuId menuId, MenuItemType itemType)
        {
            this.menuText = menuText;
            this.menuId = menuId;
            this.itemType = itemType;
        }

        public void Clear()
        {
            this.childMenuItems.Clear();
            return;
        }

        /// <summary>
        /// Unmarks every child, so any child not re-added before AddEnd is removed. For example,
        /// with children A, B, C, calling AddBegin, AddChild(A), AddChild(D) and AddEnd leaves A,
        /// D.
        /// </summary>
        public void AddBegin()
        {
            foreach (SvMenuItem menuItem in this.childMenuItems)
                menuItem.itemUpdated = false;
            return;
        }

        /// <summary>
        /// Only the first child with a matching id is removed. The removal happens after the loop
        /// because the list cannot change while it is enumerated.
        /// </summary>
        public void RemoveMenuItem(MenuId menuId)
        {
            List<SvMenuItem> removeMenuItems = new List<SvMenuItem>();
            foreach (SvMenuItem menuItem in this.childMenuItems)
            {
                if (menuItem.menuId == menuId)
                {
                    removeMenuItems.Add(menuItem);
                    break;
                }
            }

            foreach (SvMenuItem menuItem in removeMenuItems)
                this.childMenuItems.Remove(menuItem);

            return;
        }

        public void AddEnd()
        {
            List<SvMenuItem> removeMenuItems = new List<SvMenuItem>();
            foreach (SvMenuItem menuItem in this.childMenuItems)
            {
                if (!menuItem.itemUpdated)
                    removeMenuItems.Add(menuItem);
            }

            foreach (SvMenuItem menuItem in removeMenuItems)
                this.childMenuItems.Remove(menuItem);

            // Refocus after the removals so the indices match the new list; if the focused child
            // was removed, focus falls back to the first child.
            this.FocusOnMenu(this.focusMenuId);
            return;
        }

        public void AddHelpText(string helpText)
        {
            this.helpText = helpText;
            return;
        }

        /// <summary>
        /// An id that is already present is only re-marked, and its text, type and position stay
        /// unchanged.
        /// </summary>
        public void AddChildFirst(string menuText, MenuId menuId, MenuItemType itemType)
        {
            SvMenuItem m = this.MenuItemExist(menuId);
            if (m == null)
                this.childMenuItems.Insert(0, new SvMenuItem(menuText, menuId, itemType));
            else
                m.itemUpdated = true;
            return;
        }
        

        public void AddChild(string menuText, MenuId menuId, MenuItemType itemType)
        {
            SvMenuItem m = this.MenuItemExist(menuId);
            if (m == null)
                this.childMenuItems.Add(new SvMenuItem(menuText, menuId, itemType));
            else
                m.itemUpdated = true;
            return;
        }

        public void AddChild(string menuText, MenuId menuId)
        {
            AddChild(menuText, menuId, MenuItemType.Item);
            return;
        }

        /// <summary>
        /// Both indices are reset to 0 first, so an id that is not found leaves the first child
        /// focused; with no children, focusMenuId stays Empty.
        /// </summary>
        public void FocusOnMenu(MenuId focusMenuId)
        {
            this.selectedMenuIndex = 0;
            this.nextMenuIndex = 0;
            this.focusMenuId = MenuId.Empty;
            for (int i = 0; i < this.childMenuItems.Count(); i++)
            {
                if (this.childMenuItems[i].menuId == focusMenuId)
                {
                    this.selectedMenuIndex = i;
                    this.nextMenuIndex = i;
                    this.focusMenuId = focusMenuId;
                    break;
                }
            }

            if (this.childMenuItems.Count() > 0)
                this.focusMenuId = this.childMenuItems[this.selectedMenuIndex].menuId;
            return;
        }

        /// <summary>
        /// Steps from selectedMenuIndex and wraps from the first child to the last; it needs at
        /// least one child. Calling it twice without selectedMenuIndex changing gives the same
        /// target.
        /// </summary>
        public void MenuUp()
        {
            this.nextMenuIndex = this.selectedMenuIndex - 1;
            if (this.nextMenuIndex < 0)
                this.nextMenuIndex = this.childMenuItems.Count - 1;
            this.focusMenuId = this.childMenuItems[this.nextMenuIndex].menuId;
            return;
        }

        /// <summary>
        /// Steps from selectedMenuIndex and wraps past the last child back to index 0.
        /// </summary>
        public void MenuDown()
        {
            this.nextMenuIndex = this.selectedMenuIndex + 1;
            if (this.nextMenuIndex >= this.childMenuItems.Count)
                this.nextMenuIndex = 0;
            this.focusMenuId = this.childMenuItems[this.nextMenuIndex].menuId;
            return;
        }

        /// <summary>
        /// Returns the first child with the given id, or null when none matches.
        /// </summary>
        public SvMenuItem MenuItemExist(MenuId menuId)
        {
            SvMenuItem r = null;
            foreach (SvMenuItem m in this.childMenuItems)
            {
                if (m.menuId == menuId)
                {
                    r = m;
                    break;
                }
            }
            return r;
        }
    }
}
