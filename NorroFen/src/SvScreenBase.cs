/*
 * Base class for game screens and popups. It holds per-screen graphics, content and input handles,
 * loads fonts shared by all screens, draws text that can embed controller glyphs, keeps positions
 * inside the title-safe area and runs the on and off transitions. screenManager must be assigned
 * before LoadContent, because the device, sprite batch and screen size are taken from it. Each
 * frame, Update with the focus and cover flags moves TransitionPosition between 1 (off) and 0 (on)
 * and sets ScreenState, which IsActive and TransitionAlpha read. An exiting screen asks the
 * manager to remove it once its off transition ends.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using LanveLio;



namespace NorroFen
{
    public class SvScreenBase
    {
        #region control symbols
        /// <summary>
        /// Single characters kept under named constants for controller and power-up symbols.
        /// Subclasses can place one as the glyph character of a ¤ escape in text passed to
        /// DrawControlText.
        /// </summary>
        protected const string ct_LeftThumbstick = " ";
        protected const string ct_DirectionalPad = "!";
        protected const string ct_RightThumbstick = "\"";
        protected const string ct_BACK = "#";
        protected const string ct_Guide = "$";
        protected const string ct_START = "%";
        protected const string ct_X = "&";
        protected const string ct_A = "'";
        protected const string ct_Y = "(";
        protected const string ct_B = ")";
        protected const string ct_RightShoulder = "*";
        protected const string ct_RightTrigger = "+";
        protected const string ct_LeftTrigger = ",";
        protected const string ct_LeftShoulder = "-";
        protected const string ct_PwrUpAttack = ".";
        protected const string ct_PwrUpShield = "/";
        protected const string ct_PwrUpHp1 = "0";
        protected const string ct_PwrUpHp2 = "1";
        #endregion

        /// <summary>
        /// centerHelpFont is used by DrawHelpText as a horizontal screen fraction, not as a font
        /// size.
        /// </summary>
        protected float scaleMenuFont = 0.7f;
        protected float centerHelpFont = 0.5f;
        protected float scaleClearTextFont = 1f;

        public SvScreenManager screenManager;
        public GraphicsDevice device;
        protected ContentManager content;
        protected SpriteBatch spriteBatch;
        /// <summary>
        /// These are static, so the fonts and the busy texture load once and are shared by every
        /// screen instance.
        /// </summary>
        protected static SpriteFont menuFontSrc;
        protected static SpriteFont clearTextFontSrc;
        protected static SpriteFont controllerFont;
        protected static SpriteFont menuFont;
        protected static Texture2D busyTexture;
        protected Rectangle rectScreen;

        protected bool btGamePaused = false;

        public NorroFenInput gameInput;

        private TimeSpan transitionOnTime = TimeSpan.Zero;
        private TimeSpan transitionOffTime = TimeSpan.Zero;
        /// <summary>
        /// 1 means fully off and 0 fully on. A new screen starts at 1 in TransitionOn and moves
        /// toward 0.
        /// </summary>
        private float transitionPosition = 1;
        private bool isPopup = false;

        private ScreenState screenState = ScreenState.TransitionOn;
        private bool isExiting = false;
        private bool otherScreenHasFocus = false;

        public SvScreenBase()
        {
            gameInput = new NorroFenInput();
        }

        public SvScreenBase(bool isPopup)
        {
            this.isPopup = isPopup;
            gameInput = new NorroFenInput();
        }

        public virtual void Initialize() { }

        /// <summary>
        /// Can run before any screen exists. Each asset loads only while its field is still null,
        /// and menuFont is reset to menuFontSrc on every call. Loads happen under the shared lock
        /// that LoadContent, UnloadContent and the fade animation also use.
        /// </summary>
        public static void LoadStaticContent(ContentManager content)
        {
            lock (LanveLio.NorroFenLib.lockGDILoadContent)
            {
                if (menuFontSrc == null)
                    menuFontSrc = content.Load<SpriteFont>("Fonts/big_font");
                menuFont = menuFontSrc;

                if (clearTextFontSrc == null)
                    clearTextFontSrc = content.Load<SpriteFont>("Fonts/menuFont26");

                if (controllerFont == null)
                    controllerFont = content.Load<SpriteFont>("Fonts/xboxControllerFont");

                if (busyTexture == null)
                    busyTexture = content.Load<Texture2D>("Hud/compass");
            }
        }

        public virtual void LoadContent()
        {
            // Everything in this method reads from screenManager, so it must already be set.
            device = screenManager.device;
            lock (LanveLio.NorroFenLib.lockGDILoadContent)
            {
                // A full screen gets its own ContentManager so that its assets can be unloaded on
                // their own; a popup borrows the manager's one.
                if (!IsPopup)
                    content = new ContentManager(screenManager.content.ServiceProvider, "Content");
                else
                    content = screenManager.content;
                spriteBatch = screenManager.spriteBatch;

                rectScreen = screenManager.screenSize;
                // These two shared fonts come from the manager's content, so unloading one
                // screen's ContentManager does not drop them.
                if (menuFontSrc == null)
                    menuFontSrc = screenManager.content.Load<SpriteFont>("Fonts/big_font");
                menuFont = menuFontSrc;
                if (clearTextFontSrc == null)
                    clearTextFontSrc = screenManager.content.Load<SpriteFont>("Fonts/menuFont26");

                if (controllerFont == null)
                    controllerFont = content.Load<SpriteFont>("Fonts/xboxControllerFont");
            }
            btGamePaused = false;
        }

        public virtual void FocusAfterPop()
        {
        }

        public virtual void UnloadContent()
        {
            // Only non-popup screens own their ContentManager, so only they unload it; a popup's
            // borrowed manager still holds assets other screens use.
            if (!IsPopup)
            {
                lock (LanveLio.NorroFenLib.lockGDILoadContent)
                {
                    content.Unload();
                    content = null;
                }
            }
        }

        public virtual void Update(GameTime gameTime)
        {

        }

        public virtual void UpdateGameInput(GameTime gameTime)
        {

        }

        public virtual void UpdateGamerPresenceMode()
        {

        }

        public virtual void OnScreenCmd(int cmd, int param)
        {

        }

        public virtual void Draw(GameTime gameTime)
        {

        }

        // should draw content in perpetual lower middle area
        protected void DrawHelpText(string helpText, Color colorText)
        {
            // Places the text 50 pixels above the bottom edge at the screen fraction
            // centerHelpFont, clamped to the title-safe area, and draws it at scaleMenuFont.
            Vector2 textPosition = GetTextCenterPosition(centerHelpFont, (rectScreen.Height - 50));
            DrawControlTextCenter(textPosition, helpText, colorText, scaleMenuFont);
        }

        // centers text by half text length
        protected void DrawControlTextCenter(Vector2 textPosition, string controlText, Color colorText, float scale)
        {
            // The width is measured with each ¤ removed but with the escape digits and glyph still
            // counted, using scaleMenuFont and the title-safe scale rather than the scale
            // argument. Half of it is subtracted. For example, a 400-pixel string at 0.7 with a
            // safe scale of 0.9 is 252 wide, so X moves left by 126.
            textPosition.X -= menuFont.MeasureString(controlText.Replace("¤", "")).X * scaleMenuFont * screenManager.titleSafeAreaScale / 2;
            DrawControlText(textPosition, controlText, colorText, scale);
        }

        protected void DrawControlText(Vector2 textPosition, string controlText, Color colorText, float scale)
        {
            DrawControlText(textPosition, controlText, colorText, scale, true);
        }

        protected void DrawControlText(Vector2 textPosition, string controlText, Color colorText, float scale, bool useTitleSafeAreaScale)
        {
            if (useTitleSafeAreaScale)
                scale *= screenManager.titleSafeAreaScale;

            // Origins of half a line height centre each glyph vertically on textPosition.Y; the
            // controller font's origin is 20 units smaller before scaling.
            Vector2 originStandard = new Vector2(0f, menuFont.LineSpacing / 2 * scale);
            Vector2 originController = new Vector2(0f, (controllerFont.LineSpacing / 2 - 20) * scale);
            for (int i = 0; i < controlText.Length; i++)
            {
                string character = controlText.Substring(i, 1);

                // control char?
                if (character == "¤")
                {
                    // yes print control icon
                    i++;
                    // A ¤ escape has four characters: ¤, a vertical-offset digit, a size digit and
                    // the glyph. "¤73X" gives an offset of (7-5)*2 = 4 and a size of (5+3)/10 =
                    // 0.8, times scale and 0.625, which is 0.35 at an effective scale of 0.7. The
                    // index then lands on the glyph, and the loop's i++ steps past it. A non-digit
                    // or a string that ends early makes int.Parse or Substring throw.
                    float controlY = int.Parse(controlText.Substring(i, 1)) - 5;
                    controlY *= 2;

                    float controlScale = (5 + int.Parse(controlText.Substring(i + 1, 1)));
                    controlScale /= 10;

                    controlScale *= scale;
                    controlScale *= 0.625f;
                    i += 2;

                    character = controlText.Substring(i, 1);



                    Vector2 position = textPosition;
                    position.Y += controlY - 5 * scale;



                    spriteBatch.DrawString(controllerFont, character, position, Color.White, 0.0f, originController, controlScale, SpriteEffects.None, 0.0f);

                    // move to text printing position
                    textPosition.X += controllerFont.MeasureString(character).X * controlScale;
                }
                else
                {
                    spriteBatch.DrawString(menuFont, character, textPosition, colorText, 0.0f, originStandard, scale, SpriteEffects.None, 0.0f);
                    // Each character is drawn and measured on its own, so the pen advances by that
                    // character's width.
                    textPosition.X += menuFont.MeasureString(character).X * scale;
                }
            }
        }


        // gets for given horizontal center position specified vertical position and title safe area corrected position
        protected Vector2 GetTextCenterPosition(float center, int Ypos)
        {
            if (Ypos == 0)
                Ypos = 50;

            // A Ypos of 0 falls back to row 50. The centre fraction is pulled toward the middle by
            // the title-safe scale: at 1280 wide and a scale of 0.9, centre 0.25 gives
            // (0.25-0.5)*0.9+0.5 = 0.275, so X is 352. Centre 0.5 always gives the exact middle.
            Vector2 textPosition = new Vector2(rectScreen.Width * ((center - 0.5f) * screenManager.titleSafeAreaScale + 0.5f), Ypos);
            AdjustForTitleSafeArea(ref textPosition);
            return textPosition;
        }


        // es wird kontrolliert, ob die erhaltene Position ausserhalb des sichtbarenen Areales liegt

        protected void AdjustForTitleSafeArea(ref Vector2 textPosition)
        {
            // Y is kept between the top safe margin and the bottom safe margin minus one scaled
            // menu-font line, so a whole line fits. X is kept within the safe margins on both
            // sides.
            if (textPosition.Y < screenManager.titleSafeArea.Y)
                textPosition.Y = screenManager.titleSafeArea.Y;

            if (textPosition.Y > rectScreen.Height - screenManager.titleSafeArea.Y - menuFont.LineSpacing * scaleMenuFont)
                textPosition.Y = rectScreen.Height - screenManager.titleSafeArea.Y - menuFont.LineSpacing * scaleMenuFont;

            //X Values
            if (textPosition.X < screenManager.titleSafeArea.X)
                textPosition.X = screenManager.titleSafeArea.X;

            if (textPosition.X > rectScreen.Width - screenManager.titleSafeArea.X)
                textPosition.X = rectScreen.Width - screenManager.titleSafeArea.X;
        }

        /// <summary>
        /// Update with the focus and cover flags acts on the exiting flag and removes the screen
        /// once TransitionOffTime has run out.
        /// </summary>
        public virtual void ExitPopUpScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
            {
                // If the screen has a zero transition time, remove it immediately.
                screenManager.RemovePopUpScreen(this);
            }
            else
            {
                // Otherwise flag that it should transition off and then exit.
                isExiting = true;
            }
        }

        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }

        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }

        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }

        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }

        public byte TransitionAlpha
        {
            // Turns the position into opacity: 0 gives 255, 1 gives 0, and 0.5 gives 127 after
            // truncation.
            get { return (byte)(255 - TransitionPosition * 255); }
        }

        public ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }

        public bool IsExiting
        {
            get { return isExiting; }
            protected set { isExiting = value; }
        }

        public bool IsActive
        {
            get
            {
                // A screen that is still fading in already counts as active, but not while another
                // screen has focus.
                return !otherScreenHasFocus &&
                       (screenState == ScreenState.TransitionOn ||
                        screenState == ScreenState.Active);
            }
        }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // Stored first, so IsActive reflects this frame's focus even while the screen is
            // exiting.
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (isExiting)
            {
                // If the screen is going away to die, it should transition off.
                screenState = ScreenState.TransitionOff;

                if (!UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // When the transition finishes, remove the screen.
                    screenManager.RemovePopUpScreen(this);
                    // Cleared once removal has been requested, so the next Update no longer runs
                    // this branch.
                    isExiting = false;
                }
            }
            else if (coveredByOtherScreen)
            {
                // If the screen is covered by another, it should transition off.
                if (UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOff;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Hidden;
                }
            }
            else
            {
                // Otherwise the screen should transition on and become active.
                if (UpdateTransition(gameTime, transitionOnTime, -1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOn;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Active;
                }
            }
        }

        /// <summary>
        /// Returns true while the transition is still moving. Once the position reaches or passes
        /// the end for its direction, it is clamped into 0..1 and false is returned. With a 500 ms
        /// time and 16.7 ms frames each step is about 0.033, so a full transition takes about 30
        /// frames; a zero time moves by 1 and ends at once.
        /// </summary>
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            // How much should we move by?
            float transitionDelta;

            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            // Update the transition position.
            transitionPosition += transitionDelta * direction;

            // Did we reach the end of the transition?
            if ((transitionPosition <= 0) || (transitionPosition >= 1))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }

            // Otherwise we are still busy transitioning.
            return true;
        }
    }
}
