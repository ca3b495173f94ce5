/*
 * Builds, animates and draws a vertical in-game menu whose entries are plain actions, pick-one
 * lists of textured sub items, or float sliders. Callers fill the entry list with MenuItemAdd,
 * call Update each frame to advance the fade and the pulse timer, send controller input to the
 * MenuSelect methods, and call DrawMenu inside an open SpriteBatch. MenuItem is a struct, so every
 * change to an entry is made on a copy and written back into the list by index or by menu id.
 * Navigation only records the requested index, and DrawMenu commits it, so a move shows on the
 * next draw. The static LoadContent must run before any drawing, because the fonts and textures
 * are static fields shared by all menus.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using LanveLio;
#endregion

namespace NorroFenPlayLibrary
{
    // elements in the list of menues and sub menues
    public struct  MenuItem
    {
        /// <summary>
        /// Key used by GetMenuItem, UpdateMenuItem and the selection methods; lookups stop at the
        /// first entry with a matching id, so ids need to be unique.
        /// </summary>
        public int menuId;
        public string menuText;
        public string menuHelpText;
        /// <summary>
        /// Decides how the entry is drawn and how left and right act on it: List cycles menuList,
        /// Float moves menuCurr, and any other value only shows the text.
        /// </summary>
        public MenuValueType menuOption;
        /// <summary>
        /// Sub items keyed by the value reported to the caller; a null or empty dictionary makes a
        /// List entry draw and behave like plain text.
        /// </summary>
        public Dictionary<int, MenuSubItem> menuList;
        /// <summary>
        /// A position in the dictionary's enumeration order, not a key; ElementAt turns it back
        /// into a key or a sub item.
        /// </summary>
        public int menuListIndex;
        public float menuMin;
        public float menuMax;
        /// <summary>
        /// Slider value; the left and right steps keep it between menuMin and menuMax, but
        /// MenuSetSelectedSubItem does not.
        /// </summary>
        public float menuCurr;
        /// <summary>
        /// Moves the sub item texture right by this many unscaled pixels from its default centre,
        /// which is 150 pixels left of the entry's right edge.
        /// </summary>
        public int menuValueXOffset;

        /// <summary>
        /// Constructor for list and plain entries; the numeric range is zeroed because only Float
        /// entries read it. Chaining to this() zero-initializes every field first, which C# accepts
        /// for struct constructors whatever fields they then assign.
        /// </summary>
        public MenuItem(
         int menuId,
         string menuText,
         string menuHelpText,
         MenuValueType menuOption,
         Dictionary<int, MenuSubItem> menuList,
         int menuValueXOffset)
            : this()
        {
            this.menuId = menuId;
            this.menuText = menuText;
            this.menuHelpText = menuHelpText;
            this.menuOption = menuOption;
            this.menuList = menuList;
            this.menuValueXOffset = menuValueXOffset;
            this.menuListIndex = 0;
            this.menuMin = 0;
            this.menuMax = 0;
            this.menuCurr = 0;
        }

        /// <summary>
        /// Constructor for Float entries; menuList stays null, so the List branches in the draw and
        /// select methods are skipped for this entry.
        /// </summary>
        public MenuItem(
         int menuId,
         string menuText,
         string menuHelpText,
         MenuValueType menuOption,
         float minValue,
         float maxValue,
         float currValue
          )
            : this()
        {
            this.menuId = menuId;
            this.menuText = menuText;
            this.menuHelpText = menuHelpText;
            this.menuOption = menuOption;
            this.menuList = null;
            this.menuListIndex = 0;
            this.menuMin = minValue;
            this.menuMax = maxValue;
            this.menuCurr = currValue;
            this.menuValueXOffset = 0;
        }
    }

    /// <summary>
    /// One choice inside a List entry, drawn as a texture with its name centred on it.
    /// </summary>
    public struct MenuSubItem
    {
        public int menuId;
        public string menuText;
        public Texture2D menuTexture;
        public float menuTextureScale;
        /// <summary>
        /// Zero means always available; a positive value needs playerRank to be at least this high,
        /// otherwise lockedText is drawn and the select methods report -1.
        /// </summary>
        public int locketToRank;
        public string lockedText;
        public MenuSubItem(
         int menuId,
         string menuText,
         Texture2D menuTexture,
         float menuTextureScale,
         int locketToRank,
         string lockedText
         )
            : this()
        {
            this.menuId = menuId;
            this.menuText = menuText;
            this.menuTexture = menuTexture;
            this.menuTextureScale = menuTextureScale;
            this.locketToRank = locketToRank;
            this.lockedText = lockedText;
        }
    }

    /// <summary>
    /// Holds one menu's entries, selection and transition state, while the fonts and textures it
    /// draws with are static and shared by every instance.
    /// </summary>
    public class NorroFenMenu : NorroFenLib
    {
        // Text Symbols for All xBox Controller
        public const string ct_LeftThumbstick = " ";
        public const string ct_DirectionalPad = "!";
        public const string ct_RightThumbstick = "\"";
        public const string ct_BACK = "#";
        public const string ct_Guide = "$";
        public const string ct_START = "%";
        public const string ct_X = "&";
        public const string ct_A = "'";
        public const string ct_Y = "(";
        public const string ct_B = ")";
        public const string ct_RightShoulder = "*";
        public const string ct_RightTrigger = "+";
        public const string ct_LeftTrigger = ",";
        public const string ct_LeftShoulder = "-";

        public const string ct_PwrUpAttack = ".";
        public const string ct_PwrUpShield = "/";
        public const string ct_PwrUpHp1 = "0";
        public const string ct_PwrUpHp2 = "1";

        /// <summary>
        /// Entries in display order; the list index is both the drawing line and the value
        /// selectedMenuIndex points at.
        /// </summary>
        private List<MenuItem> MenuEntries = new List<MenuItem>();
        // To get Back the menu Id
        private List<int> MenuCallStackType = new List<int>();

        private Color colorMenu;
        private Color colorSelected;
        private Color colorHelpText;

        /// <summary>
        /// Filled by LoadContent and read by every draw method of every menu.
        /// </summary>
        internal static Texture2D blackTexture;
        internal static Texture2D grayTexture;
        internal static SpriteFont menuFont;
        public static SpriteFont controllerFont;
        internal static Texture2D menuTexture;
        internal static Texture2D volumeBarTexture;
        internal static Texture2D volumePinTexture;
        internal static Texture2D arrowSelectTexture;

        // testfält
        internal Rectangle rectMenuButton;

        internal Rectangle viewPort = Rectangle.Empty;
        internal Vector2 viewPortScale = Vector2.One;
        internal Rectangle rectWindow = Rectangle.Empty;
        /// <summary>
        /// When true, each entry's text is centred across the box width instead of starting at its
        /// left edge.
        /// </summary>
        protected bool centerMenu;
        internal float scaleMenuFont = 0.6f;
        internal float scaleHelpFont = 0.5f;
        internal Vector2 helpTextPos;

        //The amount of time the menu takes to transition on or off.
        internal TimeSpan transitionOnTime = TimeSpan.Zero;
        internal TimeSpan transitionOffTime = TimeSpan.Zero;

        // Menu state
        internal MenuState menuState;
        //The current position of the main menu transition, from 0 (transitioned
        //  on) to 1 (transitioned off).
        private float transitionPosition = 1;

        /// <summary>
        /// Index that drawing and input treat as highlighted; only DrawMenu changes it, by copying
        /// nextMenuIndex.
        /// </summary>
        private int selectedMenuIndex = 0;
        /// <summary>
        /// Index requested by MenuSelectUp or MenuSelectDown, waiting for the next DrawMenu to take
        /// effect.
        /// </summary>
        private int nextMenuIndex = 0;
        public bool pulsMenuColor = false;
        /// <summary>
        /// Milliseconds fed to the cosine and sine of the selection pulse; it stops growing while
        /// lockedMenu is not -1, which freezes the pulse.
        /// </summary>
        private float timePulateSelectedMenu = 0;
        /// <summary>
        /// Every input method ignores its call while this is not zero.
        /// </summary>
        private float animSelected = 0f;

        // when menu is Locked this value have to be >= 0
        private int lockedMenu = -1;
        /// <summary>
        /// Compared with each sub item's locketToRank to decide whether it is shown unlocked.
        /// </summary>
        public int playerRank = 0;

        /// <summary>
        /// Loads every shared font and texture into the static fields; a draw call made before this
        /// runs has null resources to work with.
        /// </summary>
        public static void LoadContent(ContentManager content)
        {
            blackTexture = LoadTextureThreadSafe(content, "Misc/PixelWhite");
            grayTexture = LoadTextureThreadSafe(content, "Misc/PixelGray");
            menuFont = LoadSpriteFontThreadSafe(content, "Fonts/big_font");
            controllerFont = LoadSpriteFontThreadSafe(content, "Fonts/xboxControllerFont");
            menuTexture = LoadTextureThreadSafe(content, "Misc/MenuInGame");
            volumeBarTexture = LoadTextureThreadSafe(content, "Misc/Line");
            volumePinTexture = LoadTextureThreadSafe(content, "Misc/Pin");
            arrowSelectTexture = LoadTextureThreadSafe(content, "Misc/ArrowSelect");
        }

        public NorroFenMenu(
        Rectangle viewPort,
        Vector2 viewPortScale,
        Rectangle rectWindow,
        Color colorMenu,
        Color colorSelected,
        Color colorHelpText
            )
        {
            this.viewPort = viewPort;
            this.viewPortScale = viewPortScale;
            this.rectWindow = rectWindow;
            this.colorMenu = colorMenu;
            this.colorSelected = colorSelected;
            this.colorHelpText = colorHelpText;

            this.selectedMenuIndex = 0;
            this.lockedMenu = -1;

            this.pulsMenuColor = false;
            this.timePulateSelectedMenu = 0;

            // Default first-entry box, 200 by 50 pixels, 20 pixels in from the window's top-left
            // corner.
            this.rectMenuButton = new Rectangle(20, 20, 200, 50);
            this.centerMenu = false;

            // Help text is centred horizontally in the window and placed 90 scaled pixels above
            // its bottom, e.g. Top 0, Height 720 and scale 1 give Y 630.
            this.helpTextPos = new Vector2(
              rectWindow.Left + rectWindow.Width / 2,
               rectWindow.Top + rectWindow.Height - (90 * viewPortScale.Y));
        }

        /// <summary>
        /// Moves transitionPosition toward 0 while transitioning on and toward 1 while
        /// transitioning off, switching the state to Active or Exit once UpdateTransition reports
        /// the end; other states leave the position alone.
        /// </summary>
        public void Update(float elapsedTimeSeconds)
        {
            // Update the transition position.
            if (this.menuState == MenuState.TransitionOn)
            {
                if (!UpdateTransition(elapsedTimeSeconds, this.transitionOnTime, -1))
                { // When the transition has finished,
                    // switch to the active state.
                    this.menuState = MenuState.Active;
                }
            }
            else if (this.menuState == MenuState.TransitionOff)
            {
                if (!UpdateTransition(elapsedTimeSeconds, this.transitionOffTime, 1))
                { // When the transition has finished, exit the menu.
                    this.menuState = MenuState.Exit;
                }
            }

            if (this.lockedMenu == -1)
            {
                // Converts seconds to milliseconds for the pulse, e.g. a 0.016 s frame adds 16.
                this.timePulateSelectedMenu += elapsedTimeSeconds * 1000;
            }
        }

        // Helper method for updating the screen  transition position.
        // Method copied from MenuScreen.cs.
        private bool UpdateTransition(float elapsedTimeSeconds, TimeSpan time, int direction)
        {
            // How much should we move by?
            float transitionDelta;

            // A zero duration covers the whole range in one call, so the transition ends on the
            // first Update. Otherwise, with 500 ms and a 0.016 s frame the step is 0.032, so going
            // from 1 to 0 takes about 32 frames.
            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)((elapsedTimeSeconds * 1000) / time.TotalMilliseconds);

            // Update the transition position.
            transitionPosition += transitionDelta * direction;

            // Did we reach the end of the transition?
            if ((transitionPosition <= 0) || (transitionPosition >= 1))
            {
                // Clamping the overshoot keeps TransitionAlpha within 0 to 255; returning false
                // tells Update to change the state.
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }
            // Otherwise we are still busy transitioning.
            return true;
        }

        // Method for getting the main menu alpha (Transparancy).
        // Method copied from MenuScreen.cs
        public byte TransitionAlpha
        {
            // Position 0 gives 255 (opaque), 1 gives 0, and 0.5 gives 127 because the byte cast
            // truncates 127.5.
            get { return (byte)(255 - transitionPosition * 255); }
        }

        public void MenuItemAdd(
          int menuId,
          string menuText,
          string menuHelpText,
          MenuValueType menuOption,
          Dictionary<int, MenuSubItem> menuList,
          int menuValueXOffset)
        {
            // Entries are appended, so the order of the calls sets the on-screen order and the
            // line each entry is drawn on.
            MenuEntries.Add(new MenuItem(menuId, menuText, menuHelpText, menuOption, menuList, menuValueXOffset));
        }

        public void MenuItemAdd(
            int menuId,
            string menuText,
            string menuHelpText,
            MenuValueType menuOption,
            float minValue,
            float maxValue,
            float currValue)
        {
            MenuEntries.Add(new MenuItem(menuId, menuText, menuHelpText, menuOption, minValue, maxValue, currValue));
        }

        public void MenuItemAdd(int menuId, string menuText, string menuHelpText)
        {
            // A plain entry with no list, so MenuSelectLeft and MenuSelectRight return 0 while it
            // is highlighted.
            MenuEntries.Add(new MenuItem(menuId, menuText, menuHelpText, MenuValueType.Menu, null, 0));
        }

        /// <summary>
        /// Returns a copy, since MenuItem is a struct; changes to it reach the list only through
        /// UpdateMenuItem. An unknown id yields a zeroed MenuItem with id 0 and null texts and
        /// list.
        /// </summary>
        public MenuItem GetMenuItem(int menuId)
        {
            foreach (var item in MenuEntries)
            {
                if (item.menuId == menuId)
                {
                    return item;
                }
            }
            return new MenuItem();
        }

        /// <summary>
        /// Overwrites the first entry with the same menuId; with no match the call does nothing.
        /// </summary>
        public void UpdateMenuItem(MenuItem menuItem)
        {
            for (int i = 0; i < MenuEntries.Count; i++)
            {
                if (MenuEntries[i].menuId == menuItem.menuId)
                {
                    MenuEntries[i] = menuItem;
                    return;
                }
            }
        }

        /// <summary>
        /// Turns a sub item key into its position in enumeration order, e.g. keys 10, 20 and 30
        /// with listValue 20 give menuListIndex 1. A key that is not present leaves the entry
        /// unchanged.
        /// </summary>
        public void MenuSetSelectedSubItem(int menuId, int listValue)
        {
            MenuItem menuItem = GetMenuItem(menuId);
            if (menuItem.menuList == null)
                return;
            for (int i = 0; i < menuItem.menuList.Count; i++)
            {
                int id = menuItem.menuList.Keys.ElementAt(i);
                if (id == listValue)
                {
                    menuItem.menuListIndex = i;
                    UpdateMenuItem(menuItem);
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the slider value directly, without clamping it to menuMin and menuMax.
        /// </summary>
        public void MenuSetSelectedSubItem(int menuId, float floatValue)
        {
            MenuItem menuItem = GetMenuItem(menuId);
            menuItem.menuCurr = floatValue;
            UpdateMenuItem(menuItem);
        }

        // return menu id for the selected menu
        public int MenuSelected()
        {
            // Plays the select sound and returns the highlighted entry's id; 0 is returned when
            // input is ignored.
            if (this.animSelected == 0f)
            {
                SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
                return MenuEntries[selectedMenuIndex].menuId;
            }
            return 0;
        }

        // Up to move to previus menuitem
        public void MenuSelectUp()
        {
            if (this.animSelected == 0f)
            {
                // Wraps from the first entry to the last, e.g. with 4 entries index 0 becomes 3.
                // Only nextMenuIndex changes; the highlight moves at the next DrawMenu.
                nextMenuIndex = selectedMenuIndex - 1;
                if (nextMenuIndex < 0)
                    nextMenuIndex = MenuEntries.Count - 1;
                SvSoundPlayList.PlaySoundEffektPlayList("menu_focus");
            }
        }

        // Down to move to next menuitem
        public void MenuSelectDown()
        {
            if (this.animSelected == 0f)
            {
                // Wraps from the last entry back to index 0.
                nextMenuIndex = selectedMenuIndex + 1;
                if (nextMenuIndex >= MenuEntries.Count)
                    nextMenuIndex = 0;
                SvSoundPlayList.PlaySoundEffektPlayList("menu_focus");
            }
        }

        // Liist value change right
        public int MenuSelectRight(ref float selectedValue)
        {
            // Returns the changed entry's id and reports its new value through selectedValue;
            // returns 0 and leaves selectedValue untouched when input is blocked or the entry is
            // neither a non-empty List nor a Float.
            if (this.animSelected == 0f)
            {
                // This is a copy of the struct, so every change below must be stored back into
                // MenuEntries at the same index.
                var menuItem = MenuEntries[selectedMenuIndex];
                if (menuItem.menuOption == MenuValueType.List &&
                    menuItem.menuList != null && menuItem.menuList.Count > 0)
                {
                    menuItem.menuListIndex = menuItem.menuListIndex + 1;
                    if (menuItem.menuListIndex >= menuItem.menuList.Count)
                        menuItem.menuListIndex = 0;
                    MenuEntries[selectedMenuIndex] = menuItem;
                    
                    SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
                    MenuSubItem subItem = menuItem.menuList.Values.ElementAt(menuItem.menuListIndex);
                    // selectedValue gets the sub item's key as a float when unlocked, or -1 when
                    // locked, while the index still moves onto the locked choice so it can be
                    // drawn.
                    if ((subItem.locketToRank == 0) || (subItem.locketToRank > 0 && playerRank >= subItem.locketToRank))
                        selectedValue = menuItem.menuList.Keys.ElementAt(menuItem.menuListIndex);
                    else
                        selectedValue = -1;
                    return menuItem.menuId;
                }
                else if (menuItem.menuOption == MenuValueType.Float)
                {
                    // Fixed step of 0.05 with a clamp, e.g. 0.98 becomes 1.03 and is cut to 1.0
                    // when menuMax is 1; the step does not scale with the range.
                    menuItem.menuCurr += 0.05f;
                    if (menuItem.menuCurr > menuItem.menuMax)
                        menuItem.menuCurr = menuItem.menuMax;
                    MenuEntries[selectedMenuIndex] = menuItem;
                    selectedValue = menuItem.menuCurr;
                    SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
                    return menuItem.menuId;
                }
            }
            return 0;
        }

        // Liist value change left
        public int MenuSelectLeft(ref float selectedValue)
        {
            if (this.animSelected == 0f)
            {
                var menuItem = MenuEntries[selectedMenuIndex];
                if (menuItem.menuOption == MenuValueType.List &&
                    menuItem.menuList != null && menuItem.menuList.Count > 0)
                {
                    // Wraps from the first sub item to the last.
                    menuItem.menuListIndex = menuItem.menuListIndex - 1;
                    if (menuItem.menuListIndex < 0)
                        menuItem.menuListIndex = menuItem.menuList.Count - 1;
                    MenuEntries[selectedMenuIndex] = menuItem;
                    SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
                    MenuSubItem subItem = menuItem.menuList.Values.ElementAt(menuItem.menuListIndex);
                    if ((subItem.locketToRank == 0) || (subItem.locketToRank > 0 && playerRank >= subItem.locketToRank))
                        selectedValue = menuItem.menuList.Keys.ElementAt(menuItem.menuListIndex);
                    else
                        selectedValue = -1;
                    return menuItem.menuId;
                }
                else if (menuItem.menuOption == MenuValueType.Float)
                {
                    // Same fixed step downward, e.g. 0.02 becomes -0.03 and is raised to 0 when
                    // menuMin is 0.
                    menuItem.menuCurr -= 0.05f;
                    if (menuItem.menuCurr < menuItem.menuMin)
                        menuItem.menuCurr = menuItem.menuMin;
                    MenuEntries[selectedMenuIndex] = menuItem;
                    selectedValue = menuItem.menuCurr;
                    SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
                    return menuItem.menuId;
                }
            }
            return 0;
        }

        public void FadeBackBufferToBlack(SpriteBatch spriteBatch, int alpha)
        {
            // Covers the whole viewPort with the texture tinted black; alpha is cast to byte
            // first, so only its low eight bits count, e.g. 300 becomes 44.
            spriteBatch.Draw(blackTexture, this.viewPort, new Color(0, 0, 0, (int)(byte)alpha));
        }

        public void DrawMenu(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Commits the move requested by MenuSelectUp or MenuSelectDown, so drawing and the
            // help text use the same index during this frame.
            selectedMenuIndex = nextMenuIndex;

            for (int i = 0; i < MenuEntries.Count; i++)
            {
                // Each entry is drawn on the line equal to its list index.
                DrawMenuIndex(spriteBatch, gameTime, i, i);
            }
            DrawMenuHelpText(spriteBatch, this.helpTextPos, true);
        }

        /// <summary>
        /// showIndex chooses the entry and menuLine its vertical slot, which may be fractional; the
        /// highlight compares showIndex with selectedMenuIndex before any wrapping below.
        /// </summary>
        public void DrawMenuIndex(SpriteBatch spriteBatch, GameTime gameTime, int showIndex, float menuLine)
        {
            Rectangle rectMenu = new Rectangle(
                this.rectWindow.X + rectMenuButton.X,
                this.rectWindow.Y + rectMenuButton.Y,
                rectMenuButton.Width,
                rectMenuButton.Height);
            rectMenu.Y += (int)((menuLine * 80) * scaleMenuFont * viewPortScale.Y);
            Color textColor = colorMenu;
            float colorMenuDim = 1.0f;

            bool selectedByIndex = (showIndex == selectedMenuIndex);

            float scale = scaleMenuFont;
            if (selectedByIndex)
            {
                textColor = colorSelected;
                if (this.pulsMenuColor)
                {
                    // Cosine plus one runs from 0 to 2, so the selected text grows by up to 0.1
                    // scale, repeating about every 1047 ms; the absolute sine dims only the green
                    // channel.
                    float scaleColor = (float)Math.Cos(this.timePulateSelectedMenu * 0.006f) + 1;
                    colorMenuDim = (float)Math.Abs(Math.Sin(this.timePulateSelectedMenu * 0.006f));
                    scale += (scaleColor * 0.05f);
                    byte gg = (byte)(textColor.G * colorMenuDim);
                    textColor = new Color((int)textColor.R, (int)gg, (int)textColor.B, 255);
                }
            }
            Vector2 textPosition = new Vector2(
                rectMenu.X,
                rectMenu.Y + 10 * viewPortScale.Y + (rectMenu.Height - menuFont.LineSpacing * viewPortScale.Y) / 2);
            // to make the menu selection loop ok :)
            if (showIndex < 0 || showIndex >= MenuEntries.Count())
            {
                // Folds an out-of-range index back into the list by remainder, e.g. 5 with 4
                // entries draws entry 1.
                showIndex = showIndex % MenuEntries.Count();
                showIndex = Math.Abs(showIndex);
            }
            var menuItem = MenuEntries[showIndex];
            // The origin is half a line high, so textPosition.Y marks the text's vertical middle
            // rather than its top.
            Vector2 Origin = new Vector2(0, menuFont.LineSpacing / 2);
            Vector2 TextMeasure = menuFont.MeasureString(menuItem.menuText) * scale * viewPortScale;
            if (this.centerMenu)
                textPosition.X += (rectMenu.Width / 2f) - TextMeasure.X / 2;
            spriteBatch.DrawString(menuFont, menuItem.menuText, textPosition, textColor, 0,
             Origin, scale * viewPortScale, SpriteEffects.None, 0);
            if (menuItem.menuOption == MenuValueType.List &&
                menuItem.menuList != null && menuItem.menuList.Count > 0)
            {
                if (selectedByIndex)
                {
                    // Selection arrow sits 10 scaled pixels right of the label, raised 16, at 70
                    // percent of the text scale.
                    spriteBatch.Draw(arrowSelectTexture,
                        textPosition + new Vector2(TextMeasure.X + (10 * scale * viewPortScale.X), -16 * scale * viewPortScale.Y),
                        null, Color.White, 0, Vector2.Zero, 0.7f * scale * viewPortScale,
                        SpriteEffects.None, 0);
                }
                // Same enumeration-order lookup that MenuSetSelectedSubItem and the select methods
                // use, so all of them agree on which sub item an index means.
                MenuSubItem subItem = menuItem.menuList.Values.ElementAt(menuItem.menuListIndex);
                Rectangle rectText = new Rectangle();
                rectText.Width = (int)(subItem.menuTexture.Width * viewPortScale.X * subItem.menuTextureScale);
                rectText.Height = (int)(subItem.menuTexture.Height * viewPortScale.Y * subItem.menuTextureScale);
                // Centres the texture on a point (150 - menuValueXOffset) scaled pixels left of
                // the entry's right edge, e.g. right edge 220, offset 0, scale 1 and texture width
                // 100 give X 20.
                rectText.X = (rectMenu.X + rectMenu.Width) - (int)((150 - menuItem.menuValueXOffset) * viewPortScale.X) - ((int)rectText.Width / 2);
                // Centred vertically in the entry box, then raised 10 scaled pixels.
                rectText.Y = rectMenu.Y + (rectMenu.Height - rectText.Height) / 2 - (int)(10 * viewPortScale.Y);
                // Unlocked sub items draw in their own colours with the name centred over the
                // texture in the help colour.
                if ((subItem.locketToRank == 0) || (playerRank >= subItem.locketToRank))
                {
                    spriteBatch.Draw(subItem.menuTexture,
                        new Vector2(rectText.X, rectText.Y), null, Color.White, 0, Vector2.Zero,
                        viewPortScale * subItem.menuTextureScale, SpriteEffects.None, 0);
                    TextMeasure = menuFont.MeasureString(subItem.menuText) * viewPortScale;
                    Origin = new Vector2(TextMeasure.X / 2, (menuFont.LineSpacing / 2) * viewPortScale.Y);
                    textPosition.X = rectText.X + rectText.Width / 2f;
                    textPosition.Y = rectMenu.Y + rectMenu.Height / 2 - 1 * viewPortScale.Y;
                    spriteBatch.DrawString(menuFont, subItem.menuText, textPosition,
                        this.colorHelpText, 0, Origin, scaleHelpFont * viewPortScale, SpriteEffects.None, 0);
                }
                else
                {
                    // Locked sub items draw the texture tinted black, with lockedText in the rank
                    // text colour instead of the name.
                    spriteBatch.Draw(subItem.menuTexture,
                        new Vector2(rectText.X, rectText.Y), null, Color.Black, 0, Vector2.Zero,
                        viewPortScale * subItem.menuTextureScale, SpriteEffects.None, 0);
                    TextMeasure = menuFont.MeasureString(subItem.lockedText) * viewPortScale;
                    Origin = new Vector2(TextMeasure.X / 2, (menuFont.LineSpacing / 2) * viewPortScale.Y);
                    textPosition.X = rectText.X + rectText.Width / 2f;
                    textPosition.Y = rectMenu.Y + rectMenu.Height / 2 - 1 * viewPortScale.Y;
                    spriteBatch.DrawString(menuFont, subItem.lockedText, textPosition,
                        SvRanks.rankTextColor, 0, Origin, scaleHelpFont * viewPortScale, SpriteEffects.None, 0);
                    
                }
            }
            else if (menuItem.menuOption == MenuValueType.Float)
            {
                if (selectedByIndex)
                {
                    spriteBatch.Draw(arrowSelectTexture,
                        textPosition + new Vector2(TextMeasure.X + (10 * scale * viewPortScale.X), -16 * scale * viewPortScale.Y),
                        null, Color.White, 0, Vector2.Zero, 0.7f * scale * viewPortScale,
                        SpriteEffects.None, 0);
                }
                // Fraction of the range, e.g. min 0, max 1 and current 0.5 give 0.5.
                float valuePert = (menuItem.menuCurr - menuItem.menuMin) / (menuItem.menuMax - menuItem.menuMin);
                // The pin travels the bar width minus its own width so it never passes the bar's
                // end, e.g. bar 200 and pin 20 at 0.5 give 90 pixels at scale 1.
                int vp = (int)((volumeBarTexture.Width - volumePinTexture.Width) * valuePert * viewPortScale.X);
                // The slider starts 350 scaled pixels right of where the label starts, whatever
                // the label's length.
                textPosition.X += 350 * viewPortScale.X;
                textPosition.Y += 0;
                spriteBatch.Draw(volumeBarTexture,
                    new Rectangle((int)textPosition.X, (int)textPosition.Y - 5,
                        (int)(volumeBarTexture.Width * viewPortScale.X), (int)(volumeBarTexture.Height * viewPortScale.Y)),
                        volumeBarTexture.Bounds, Color.White);
                spriteBatch.Draw(volumePinTexture,
                    new Rectangle((int)textPosition.X + vp, (int)textPosition.Y - 5,
                        (int)(volumePinTexture.Width * viewPortScale.X), (int)(volumePinTexture.Height * viewPortScale.Y)),
                        volumePinTexture.Bounds, Color.White);
            }
        }

        public void DrawMenuHelpText(SpriteBatch spriteBatch, Vector2 textPosition, bool centerText)
        {
            // Shows the help text of the committed selection; an empty string draws nothing.
            var menuItem = MenuEntries[selectedMenuIndex];
            if (menuItem.menuHelpText != "")
            {
                NorroFenMenu.DrawControlText(spriteBatch, textPosition,
                    menuItem.menuHelpText, colorHelpText, menuFont, controllerFont,
                    scaleHelpFont * viewPortScale, centerText);
            }
        }

        /// <summary>
        /// Draws a line one character at a time, mixing menuFont text with controllerFont symbols.
        /// A symbol is written as ¤ followed by a vertical digit, a size digit and the symbol
        /// character. With centerText, a first pass sums the same widths so the line can be shifted
        /// left by half of the total.
        /// </summary>
        public static void DrawControlText(SpriteBatch spriteBatch,
            Vector2 textPosition, string controlText, Color colorText,
            SpriteFont menuFont, SpriteFont controllerFont,
            Vector2 scale, bool centerText)
        {
            // LineSpacing / 2 is integer division, so an odd line spacing loses half a pixel
            // before scaling.
            Vector2 Origin = new Vector2(0, (menuFont.LineSpacing / 2) * scale.Y);
            Vector2 OriginSymbol = new Vector2(0, (controllerFont.LineSpacing / 2 - 20) * scale.Y);
            Vector2 scaleSymbol;

            if (centerText)
            {
                Vector2 TextMeasure = Vector2.Zero;
                for (int i = 0; i < controlText.Length; i++)
                {
                    string charTxt = controlText.Substring(i, 1);
                    if (charTxt == "¤")
                    {
                        // After the marker, i points at the vertical digit and two more steps
                        // reach the symbol character; the loop's own increment then moves past it.
                        // A non-digit makes int.Parse throw FormatException, and a marker too near
                        // the end makes Substring throw ArgumentOutOfRangeException.
                        i++; // jump to the sign digit of symbol.
                        int signDigit = int.Parse(controlText.Substring(i, 1));
                        // The size digit sets the symbol scale: 5 gives 0.7 of the text scale, 0
                        // gives 0.35 and 9 gives 0.98.
                        scaleSymbol = scale * 0.7f * (5 + int.Parse(controlText.Substring(i + 1, 1))) / 10;
                        i = i + 2; // read the char digit of symbol.
                        charTxt = controlText.Substring(i, 1);
                        TextMeasure.X += controllerFont.MeasureString(charTxt).X * scaleSymbol.X;
                    }
                    else
                    {
                        TextMeasure.X += menuFont.MeasureString(charTxt).X * scale.X;
                    }
                }
                // Only X moves, because TextMeasure.Y stays zero.
                textPosition -= (TextMeasure) / 2;
            }
            for (int i = 0; i < controlText.Length; i++)
            {
                string charTxt = controlText.Substring(i, 1);
                if (charTxt == "¤")
                {
                    i++; // jump to the sign digit of symbol.
                    // The vertical digit 5 leaves the symbol in place and each step away moves it
                    // by 2 scaled pixels, e.g. 7 at scale 0.5 moves it 2 pixels down.
                    float ySign = scale.Y * (int.Parse(controlText.Substring(i, 1)) - 5) * 2;
                    scaleSymbol = scale * 0.7f * (5 + int.Parse(controlText.Substring(i + 1, 1))) / 10;
                    i = i + 2; // read the char digit of symbol.
                    charTxt = controlText.Substring(i, 1);
                    Vector2 curPos = textPosition;
                    // The symbol is also raised by five times its own scale.
                    curPos.Y += ySign - 5 * scaleSymbol.Y;
                    spriteBatch.DrawString(controllerFont, charTxt, curPos, Color.White,
                        0, OriginSymbol, scaleSymbol, SpriteEffects.None, 0);
                    // The advance must match the measuring pass exactly, or a centred line would
                    // end off-centre.
                    textPosition.X += controllerFont.MeasureString(charTxt).X * scaleSymbol.X;
                }
                else
                {
                    spriteBatch.DrawString(menuFont, charTxt, textPosition, colorText,
                        0, Origin, scale, SpriteEffects.None, 0);
                    // Spacing comes from summing single-character widths rather than measuring the
                    // string as a whole.
                    textPosition.X += menuFont.MeasureString(charTxt).X * scale.X;
                }
            }
        }

    }
}
