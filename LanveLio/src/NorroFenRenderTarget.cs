/*
 * Splits the back buffer into one to four off-screen render targets, one per player or per eye,
 * and composites them back to the screen through a post-processing shader. The constructor picks a
 * layout from VIEWOPTION and fills parallel lists (viewport descriptor, destination rectangle,
 * render target, sky flare) that share one index per pass. Draw is then called repeatedly: each
 * true return binds the next target and publishes playerIndex, camera3D and currentSkyFlare so the
 * caller can render that pass. The call after the last pass draws every target to the screen with
 * its chosen effect, rewinds the counters and returns false. SetPlayerEffects chooses the effect
 * for the pass in progress.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanveLio
{
    /// <summary>
    /// Holds the render targets and the pass counters; the counters persist between calls, so a
    /// sequence that stops before Draw returns false resumes at the next pass on the following
    /// call.
    /// </summary>
    public class NorroFenRenderTarget : NorroFenLib
    {
        /// <summary>
        /// Viewport descriptors: one per pass in the 2D layouts, TWOPLAYER_3D_VLVR and
        /// TWOPLAYER_3D2D_SPLIT_VLVR, a single entry in ONEPLAYER_3D_VLVR, and none for NONE.
        /// </summary>
        public List<SvPlayerViewPort> playerViewPort;
        /// <summary>
        /// Where each target lands on the back buffer when composited; same index as
        /// showRenderTarget.
        /// </summary>
        private List<Rectangle> rectRenderTarget;
        /// <summary>
        /// One off-screen target per pass: 4x multisampled, 24-bit depth, display format, with
        /// DiscardContents so contents are not preserved between bindings.
        /// </summary>
        private List<RenderTarget2D> showRenderTarget;
        /// <summary>
        /// One sky flare per render target; Draw exposes the current pass's flare through
        /// currentSkyFlare.
        /// </summary>
        private List<NorroFenSkyFlare> skyFlareTarget;

        /// <summary>
        /// Layout chosen at construction; nothing changes it afterwards.
        /// </summary>
        private VIEWOPTION typeOfView;
        /// <summary>
        /// Passes Draw runs before compositing: 1 for NONE and ONEPLAYER_2D, 2 for TWOPLAYER_2D,
        /// ONEPLAYER_3D_VLVR and TWOPLAYER_3D2D_SPLIT_VLVR, 3 for THREEPLAYER_2D, 4 for
        /// FOURPLAYER_2D and TWOPLAYER_3D_VLVR.
        /// </summary>
        private int drawCount;
        /// <summary>
        /// Index of the next pass, from 0 up to drawCount; reaching drawCount triggers compositing
        /// and a reset to 0.
        /// </summary>
        private int drawIndex;
        /// <summary>
        /// Index of the pass most recently started, the slot SetPlayerEffects writes to; outside
        /// NONE it is not reset after compositing, so it keeps drawCount - 1 until the next pass
        /// begins.
        /// </summary>
        private int currentDrawIndex;
        /// <summary>
        /// The sky flare belonging to the pass in progress, set by Draw before it returns true.
        /// </summary>
        public NorroFenSkyFlare currentSkyFlare;
        /// <summary>
        /// Player rendered by the current pass; 0 unless the layout sets it in Draw, and reset to 0
        /// after compositing.
        /// </summary>
        private int playerIndex;
        /// <summary>
        /// True when the safe area has a left inset, e.g. titleSafeArea.X = 64; the composited
        /// tiles then leave margins, so the back buffer is cleared to black before they are drawn.
        /// </summary>
        private bool clearTarget;
        /// <summary>
        /// PostEffects shader handed to SpriteBatch when compositing; its technique is switched per
        /// tile.
        /// </summary>
        private Effect effect;
        /// <summary>
        /// Post effect per pass, four slots to cover the largest drawCount; entries start as NONE
        /// (value 0) and keep their value across frames until SetPlayerEffects changes them.
        /// </summary>
        private AFTEREFFECT[] effectType;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Full back buffer rectangle as it was at construction.
        /// </summary>
        private Rectangle rectScreen;
        /// <summary>
        /// Eye offsets (-0.05, 0, 0) and (0.05, 0, 0) built from eye3DDist; only the two 3D_VLVR
        /// layouts set them.
        /// </summary>
        private Vector3 camera3DLeft;
        private Vector3 camera3DRight;
        /// <summary>
        /// Eye offset for the current pass, set by Draw in ONEPLAYER_3D_VLVR and TWOPLAYER_3D_VLVR;
        /// it stays Vector3.Zero in every other layout.
        /// </summary>
        public Vector3 camera3D;
        private const float eye3DDist = 0.05f;

        /// <summary>
        /// Post effects per composited tile; SetCurrentEffects maps each value to a technique name
        /// in the PostEffects shader. NO_EFFECT and BLACK_AND_WHITE share values with NONE and
        /// GRAYSCALEEFFECT, so they select the same techniques.
        /// </summary>
        public enum AFTEREFFECT
        {
            NONE = 0,
            BLUREFFECT = 1,
            EMBOSSEDEFFECT = 2,
            GRAYSCALEEFFECT = 3,
            CHALKEFFECT = 4,
            WAVYEFFECT = 5,
            NO_EFFECT = NONE,
            BLACK_AND_WHITE = GRAYSCALEEFFECT,
        }

        /// <summary>
        /// Screen layouts. Values 1 to 4 equal the number of 2D passes, and 10 to 12 are the
        /// layouts with eye offsets or half-width targets. The underscore-prefixed names share
        /// those values, so the switches in the constructor and Draw treat them identically.
        /// </summary>
        public enum VIEWOPTION
        {
            NONE = 0,
            ONEPLAYER_2D = 1,
            TWOPLAYER_2D = 2,
            THREEPLAYER_2D = 3,
            FOURPLAYER_2D = 4,
            ONEPLAYER_3D_VLVR = 10,
            TWOPLAYER_3D_VLVR = 11,
            TWOPLAYER_3D2D_SPLIT_VLVR = 12,
            _001_VIEWPORT_FULL = ONEPLAYER_2D,
            _002_VIEWPORT_2_SPLITTED_HORIZONTALLY = TWOPLAYER_2D,
            _003_VIEWPORT_3_SPLITTED_HORIZONTALLY = THREEPLAYER_2D,
            _004_VIEWPORT_4_SPLITTED_MATRIXED = FOURPLAYER_2D,
            _010_DOUBLEVIEW_MIRROR_VERTICALLY_SPLIT_TO_2_VIEWPORTS = ONEPLAYER_3D_VLVR,
            _011_DOUBLEVIEW_MIRROR_TRIANGLE_VERTICALLY_SPLIT_TO_2_VIEWPORTS = TWOPLAYER_3D_VLVR,
            _012_DUALVIEW_VERTICALLY_SPLIT_TO_2_VIEWPORTS = TWOPLAYER_3D2D_SPLIT_VLVR,
        };

        /// <summary>
        /// Creates an instance with no targets, shader or lists; only the layout constructor
        /// prepares what Draw uses.
        /// </summary>
        public NorroFenRenderTarget()
        {
        }

        /// <summary>
        /// Builds every per-pass resource for the chosen layout, reading NorroFenLib.device,
        /// content, titleSafeArea and titleSafeAreaScale, which therefore have to be set before
        /// construction.
        /// </summary>
        public NorroFenRenderTarget(SpriteBatch spriteBatch, VIEWOPTION typeOfView)
        {
            GraphicsDevice device = NorroFenLib.device;
            Rectangle titleSafeArea = NorroFenLib.titleSafeArea;
            // Sizes come from the back buffer at this moment; the targets are not rebuilt if it
            // changes later.
            int width = device.PresentationParameters.BackBufferWidth;
            int height = device.PresentationParameters.BackBufferHeight;
            this.spriteBatch = spriteBatch;
            this.typeOfView = typeOfView;
            // Shader loading shares NorroFenLib.lockGDILoadContent, so it never overlaps another
            // load guarded by the same lock.
            lock (NorroFenLib.lockGDILoadContent)
                effect = NorroFenLib.content.Load<Effect>("Shaders/PostEffects");
            // Four slots, the most passes any layout uses.
            effectType = new AFTEREFFECT[4];
            rectScreen = new Rectangle(0, 0, width, height);
            playerViewPort = new List<SvPlayerViewPort>();
            rectRenderTarget = new List<Rectangle>();
            showRenderTarget = new List<RenderTarget2D>();
            skyFlareTarget = new List<NorroFenSkyFlare>();
            drawIndex = 0;
            playerIndex = 0;
            camera3D = Vector3.Zero;
            float width25pctOfTotal;
            float height25pctofTotal;
            // Only the layouts that place tiles by the safe area turn this on below.
            clearTarget = false;
            switch (typeOfView)
            {
                // One pass with no render target bound; the lists stay empty and Draw composites
                // nothing.
                case VIEWOPTION.NONE:
                    drawCount = 1;
                    break;
                // A single full-screen target with the real safe area and a 65-degree field of
                // view; the tile covers the screen, so clearTarget stays false.
                case VIEWOPTION.ONEPLAYER_2D:
                    drawCount = 1;
                    playerViewPort.Add(new SvPlayerViewPort(rectScreen, titleSafeArea,
                        (float)rectScreen.Width / rectScreen.Height,
                        MathHelper.ToRadians(65), Vector2.One));
                    rectRenderTarget.Add(rectScreen);
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, width, height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    break;
                // Two stacked tiles, each the safe-area width and half its height. With a 1280x720
                // buffer and safe area (64, 36, 1152, 648), each target is 1152x324, drawn at (64,
                // 36) and (64, 360); the lower Y is half the full height, not based on the safe
                // area.
                case VIEWOPTION.TWOPLAYER_2D:
                    drawCount = 2;
                    height25pctofTotal = 1f / 2;
                    Rectangle fullScreenRect = new Rectangle(0, 0, titleSafeArea.Width, titleSafeArea.Height / 2);
                    clearTarget = titleSafeArea.X > 0;
                    // Each viewport gets its tile rectangle as both area and safe area, a
                    // 45-degree field of view and the safe-area scale times 0.8.
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(45), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.8f));
                    rectRenderTarget.Add(new Rectangle(titleSafeArea.X, titleSafeArea.Y, fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    //second
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(45), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.8f));
                    rectRenderTarget.Add(new Rectangle(titleSafeArea.X, (int)(height * height25pctofTotal), fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    break;
                // One wide tile on top plus two half-width tiles below. With the same sample
                // numbers, the top tile is 1152x324 at (64, 36) and the bottom tiles are 576x324
                // at (64, 360) and (640, 360), the right one placed at half the full width.
                case VIEWOPTION.THREEPLAYER_2D:
                    drawCount = 3;
                    height25pctofTotal = 1f / 2;
                    fullScreenRect = new Rectangle(0, 0, titleSafeArea.Width, titleSafeArea.Height / 2);
                    clearTarget = titleSafeArea.X > 0;
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(45), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.8f));
                    rectRenderTarget.Add(new Rectangle(titleSafeArea.X, titleSafeArea.Y, fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    //second
                    width25pctOfTotal = 1f / 2;
                    height25pctofTotal = 1f / 2;
                    //for each player Screensize (renderTarget) only < screensize
                    fullScreenRect = new Rectangle(0, 0, titleSafeArea.Width / 2, titleSafeArea.Height / 2);
                    // The narrower tiles use a 65-degree field of view and a scale factor of 0.7
                    // instead of 45 and 0.8.
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                       (float)fullScreenRect.Width / fullScreenRect.Height,
                       MathHelper.ToRadians(65), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.7f));
                    rectRenderTarget.Add(new Rectangle(titleSafeArea.X, (int)(height * height25pctofTotal), fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(65), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.7f));
                    rectRenderTarget.Add(new Rectangle((int)(width * width25pctOfTotal), (int)(height * height25pctofTotal), fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    break;
                // A 2x2 grid of tiles, each half the safe area in both directions: 576x324 at (64,
                // 36), (640, 36), (64, 360) and (640, 360) for the sample buffer. Passes run
                // top-left, top-right, bottom-left, bottom-right.
                case VIEWOPTION.FOURPLAYER_2D:
                    drawCount = 4;
                    width25pctOfTotal = 1f / 2;
                    height25pctofTotal = 1f / 2;
                    //4 Players - Screen and RenderTarget Size will be the same = 1/4 Full Screen
                    fullScreenRect = new Rectangle(0, 0, titleSafeArea.Width / 2, titleSafeArea.Height / 2);
                    clearTarget = titleSafeArea.X > 0;
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(65), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.7f));
                    rectRenderTarget.Add(new Rectangle(titleSafeArea.X, titleSafeArea.Y,
                        fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(65), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.7f));
                    rectRenderTarget.Add(new Rectangle((int)(width * width25pctOfTotal), titleSafeArea.Y,
                        fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                         false, device.DisplayMode.Format, DepthFormat.Depth24,
                         4,
                         RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(65), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.7f));
                    rectRenderTarget.Add(new Rectangle(titleSafeArea.X, (int)(height * height25pctofTotal),
                       fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(65), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.7f));
                    rectRenderTarget.Add(new Rectangle((int)(width * width25pctOfTotal), (int)(height * height25pctofTotal),
                        fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    break;
                // Two half-width, full-height targets side by side for the left and right eye of
                // one player: 640x720 at (0, 0) and (640, 0) for a 1280x720 buffer. The safe area
                // is not used for placement, so clearTarget stays false.
                case VIEWOPTION.ONEPLAYER_3D_VLVR:
                    drawCount = 2;
                    width25pctOfTotal = 1f / 2;
                    fullScreenRect = new Rectangle(0, 0, (int)(rectScreen.Width * width25pctOfTotal), rectScreen.Height);
                    // titleSafeArea1 is a copy of the Rectangle struct, so halving its X and width
                    // leaves NorroFenLib.titleSafeArea unchanged; X 64 and width 1152 become 32
                    // and 576.
                    Rectangle titleSafeArea1 = titleSafeArea;
                    titleSafeArea1.X = (int)(titleSafeArea1.X * width25pctOfTotal);
                    titleSafeArea1.Width = (int)(titleSafeArea1.Width * width25pctOfTotal);
                    // The single viewport added below serves both eye passes, since Draw leaves
                    // playerIndex at 0 in this layout. It gets the full screen's aspect ratio
                    // (1280/720, about 1.78) while each target is half as wide, plus a scale of
                    // (0.5, 1).
                    Vector2 titleOrigSizeOverRender = new Vector2(0.5f, 1f);
                    /**
                     * Landscapes
                     *  50%Width SvPlayerPort 65deg rendertarget
                     * VL/VR
                     *  50%Width SvPlayerPort 65deg rendertarget
                     * Titlesafearea changed when left right float Numeric
                     * rectangle changed
                     */
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, titleSafeArea1,
                        (float)rectScreen.Width / rectScreen.Height,
                        MathHelper.ToRadians(65), titleOrigSizeOverRender));
                    // Left-eye target first (index 0), right-eye second; Draw pairs them with
                    // camera3DLeft and camera3DRight in that order.
                    rectRenderTarget.Add(new Rectangle(0, 0, (int)(width * width25pctOfTotal), height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, (int)(width * width25pctOfTotal), height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    rectRenderTarget.Add(new Rectangle((int)(width * width25pctOfTotal), 0, (int)(width * width25pctOfTotal), height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, (int)(width * width25pctOfTotal), height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    camera3DLeft = Vector3.Left * eye3DDist;
                    camera3DRight = Vector3.Right * eye3DDist;
                    break;
                // Four tiles laid out as in FOURPLAYER_2D. Draw gives passes 0 and 2 the left-eye
                // offset and passes 1 and 3 the right-eye offset, while passes 0 and 1 render
                // player 0 and passes 2 and 3 render player 1, so each row holds one player's two
                // eyes.
                case VIEWOPTION.TWOPLAYER_3D_VLVR:
                    //Merge 2 Screen in one Screen Full vertical You will have 4 screen 50%
                    drawCount = 4;
                    width25pctOfTotal = 1f / 2;
                    height25pctofTotal = 1f / 2;
                    fullScreenRect = new Rectangle(0, 0, titleSafeArea.Width / 2, titleSafeArea.Height / 2);
                    clearTarget = titleSafeArea.X > 0;
                    /**
                     * Landscapes
                     * Same For Left Right Player so much less than playerport width Left Eye right Eye
                     * Titlesafearea50% width
                     */
                    /** PLAYER 1 PLAYER 2**/
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(65), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.7f));
                    rectRenderTarget.Add(new Rectangle(titleSafeArea.X, titleSafeArea.Y,
                        fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                       (float)fullScreenRect.Width / fullScreenRect.Height,
                       MathHelper.ToRadians(65), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.7f));
                    rectRenderTarget.Add(new Rectangle((int)(width * width25pctOfTotal), titleSafeArea.Y,
                        fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                         false, device.DisplayMode.Format, DepthFormat.Depth24,
                         4,
                         RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    /** SCREEN LEFT LEFT EYE / LEFT RIGHT EYE**/
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(65), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.7f));
                    rectRenderTarget.Add(new Rectangle(titleSafeArea.X, (int)(height * height25pctofTotal),
                       fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    /** SCREEN RIGHT LEFT EYE / RIGHT RIGHT EYE**/
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, fullScreenRect,
                        (float)fullScreenRect.Width / fullScreenRect.Height,
                        MathHelper.ToRadians(65), Vector2.One * NorroFenLib.titleSafeAreaScale * 0.7f));
                    rectRenderTarget.Add(new Rectangle((int)(width * width25pctOfTotal), (int)(height * height25pctofTotal),
                        fullScreenRect.Width, fullScreenRect.Height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, fullScreenRect.Width, fullScreenRect.Height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    camera3DLeft = Vector3.Left * eye3DDist;
                    camera3DRight = Vector3.Right * eye3DDist;
                    break;
                // The same half-width, full-height pair as ONEPLAYER_3D_VLVR, but with a viewport
                // per half and no eye offsets. Draw sets playerIndex to the pass index, so player
                // 0 draws the left half and player 1 the right half, and camera3D stays zero.
                case VIEWOPTION.TWOPLAYER_3D2D_SPLIT_VLVR:
                    //Merge 2 Screen in one Screen Full vertical
                    drawCount = 2;
                    width25pctOfTotal = 1f / 2;
                    /** This Landscape camera = 50%Width**/
                    fullScreenRect = new Rectangle(0, 0, (int)(rectScreen.Width * width25pctOfTotal), rectScreen.Height);
                    titleSafeArea1 = titleSafeArea;
                    titleSafeArea1.X = (int)(titleSafeArea1.X * width25pctOfTotal);
                    titleSafeArea1.Width = (int)(titleSafeArea1.Width * width25pctOfTotal);
                    titleOrigSizeOverRender = new Vector2(0.5f, 1f);
                    /**
                     * Landscapes
                     *  50%Width SvPlayerPort 65deg rendertarget
                     * VL/VR
                     *  50%Width SvPlayerPort 65deg rendertarget
                     * Titlesafearea changed when left right float Numeric
                     * rectangle changed
                     */
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, titleSafeArea1,
                        (float)rectScreen.Width / rectScreen.Height,
                        MathHelper.ToRadians(65), titleOrigSizeOverRender));
                    rectRenderTarget.Add(new Rectangle(0, 0, (int)(width * width25pctOfTotal), height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, (int)(width * width25pctOfTotal), height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    playerViewPort.Add(new SvPlayerViewPort(fullScreenRect, titleSafeArea1,
                        (float)rectScreen.Width / rectScreen.Height,
                        MathHelper.ToRadians(65), titleOrigSizeOverRender));
                    rectRenderTarget.Add(new Rectangle((int)(width * width25pctOfTotal), 0, (int)(width * width25pctOfTotal), height));
                    showRenderTarget.Add(new RenderTarget2D(NorroFenLib.device, (int)(width * width25pctOfTotal), height,
                        false, device.DisplayMode.Format, DepthFormat.Depth24,
                        4,
                        RenderTargetUsage.DiscardContents));
                    skyFlareTarget.Add(new NorroFenSkyFlare());
                    break;
            }

            // Each flare loads its occlusion content once all have been created; there is one
            // flare per render target.
            foreach (NorroFenSkyFlare skyFlare in skyFlareTarget)
            {
                skyFlare.LoadOcclusionContent();
            }
        }
        /// <summary>
        /// Player whose pass is in progress, as set by the last Draw call; 0 between sequences.
        /// </summary>
        public int DrawPlayerIndex()
        {
            return playerIndex;
        }

        /// <summary>
        /// Sets the post effect for the slot of the pass most recently started by Draw; it is
        /// applied at compositing and stays for later frames. Called after compositing, it writes
        /// the last pass's slot, because currentDrawIndex is not reset.
        /// </summary>
        public void SetPlayerEffects(AFTEREFFECT newEffect)
        {
            effectType[currentDrawIndex] = newEffect;
        }

        /// <summary>
        /// Switches the shared shader to the technique for one tile; a value outside the listed
        /// cases leaves the previous technique active.
        /// </summary>
        private void SetCurrentEffects(AFTEREFFECT newEffect)
        {
            switch (newEffect)
            {
                case AFTEREFFECT.NONE:
                    effect.CurrentTechnique = effect.Techniques["NoneEffect"];
                    break;
                case AFTEREFFECT.BLUREFFECT:
                    effect.CurrentTechnique = effect.Techniques["BlurEffect"];
                    break;
                case AFTEREFFECT.EMBOSSEDEFFECT:
                    effect.CurrentTechnique = effect.Techniques["EmbossedEffect"];
                    break;
                case AFTEREFFECT.GRAYSCALEEFFECT:
                    effect.CurrentTechnique = effect.Techniques["GrayScaleEffect"];
                    break;
                case AFTEREFFECT.CHALKEFFECT:
                    effect.CurrentTechnique = effect.Techniques["ChalkEffect"];
                    break;
                case AFTEREFFECT.WAVYEFFECT:
                    effect.CurrentTechnique = effect.Techniques["WavyEffect"];
                    break;
            }
        }

        /// <summary>
        /// Advances the pass sequence by one step, returning true while a pass is ready to render
        /// and false once compositing is done. With drawCount 2 the calls return true, true, false:
        /// the first two bind targets 0 and 1, and the third draws both to the screen and rewinds.
        /// </summary>
        public bool Draw()
        {
            // NONE binds and composites nothing: it yields one pass rendered to whatever target is
            // already bound, then returns false.
            if (typeOfView == VIEWOPTION.NONE)
            {
                currentDrawIndex = 0;
                if (drawIndex < drawCount)
                {
                    drawIndex++;
                    return true;
                }
                else
                {
                    drawIndex = 0;
                    return false;
                }
            }
            if (drawIndex < drawCount)
            {
                // Binding the pass's target before returning lets the caller draw straight into
                // it.
                NorroFenLib.device.SetRenderTarget(showRenderTarget[drawIndex]);
                currentSkyFlare = skyFlareTarget[drawIndex];
                currentDrawIndex = drawIndex;
                // Publishes per-layout state for the caller: which player, and in the 3D layouts
                // which eye offset; layouts not listed keep playerIndex at 0.
                switch (typeOfView)
                {
                    case VIEWOPTION.TWOPLAYER_2D:
                    case VIEWOPTION.THREEPLAYER_2D:
                    case VIEWOPTION.FOURPLAYER_2D:
                        playerIndex = drawIndex;
                        break;
                    case VIEWOPTION.ONEPLAYER_3D_VLVR:
                        camera3D = drawIndex == 0 ? camera3DLeft : camera3DRight;
                        break;
                    case VIEWOPTION.TWOPLAYER_3D_VLVR:
                        // drawIndex 0, 1, 2, 3 gives eyes left, right, left, right and players 0,
                        // 0, 1, 1.
                        camera3D = drawIndex == 0 || drawIndex == 2 ? camera3DLeft : camera3DRight;
                        playerIndex = drawIndex > 1 ? 1 : 0;
                        break;
                    case VIEWOPTION.TWOPLAYER_3D2D_SPLIT_VLVR:
                        playerIndex = drawIndex;
                        break;
                }

                drawIndex++;
                return true;
            }
            else
            {
                // Rebinding null returns drawing to the back buffer before compositing.
                NorroFenLib.device.SetRenderTarget(null);
                if (clearTarget)
                {
                    // The depth and stencil values are ignored, because only the Target flag is
                    // cleared.
                    NorroFenLib.device.Clear(ClearOptions.Target, Color.Black, 0, 0);
                }
                // Each tile gets its own Begin/End so its effect technique can differ. Opaque
                // blending overwrites the destination, and every layout sizes rectRenderTarget[i]
                // to match its target, so the tiles are drawn unscaled.
                for (int i = 0; i < drawCount; i++)
                {
                    SetCurrentEffects(effectType[i]);
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
                    spriteBatch.Draw(showRenderTarget[i], rectRenderTarget[i], Color.White);
                    spriteBatch.End();
                }
                // Rewinding here lets the next call start the first pass of a new sequence.
                drawIndex = 0;
                playerIndex = 0;
                return false;
            }
        }
    }
}
