/*
 * Holds process-wide settings and shared graphics objects as static fields, and offers helpers
 * used across the game. InitGraphic must run before code reads device, content, mapContent or
 * effectMapBuilder, and Init sets the unit scale from which the builder-object scale is derived.
 * The Load...ThreadSafe helpers serialize content loading on one shared lock object. The
 * VectorToStream/VectorFromStream pairs write and read vector components as 32-bit floats,
 * dividing by a scale on write and multiplying on read.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Threading;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace LanveLio
{

    /// <summary>
    /// Every member is static or const, so the class works as a global container and needs no
    /// instance.
    /// </summary>
    public class NorroFenLib
    {
        // Internal names for the scaling of the units and the
        // global access to graphic arcitecture and content manager
        public const float PLAY_GAME_SCALE = 1.0f;
        /// <summary>
        /// Builder objects are drawn at 1/350 of the play scale.
        /// </summary>
        public const float BUILD_LIB_SCALE = 350.0f; 

        public static float scaleUnits = 1.0f;
        /// <summary>
        /// Value for the default scaleUnits of 1 is 1/350, about 0.002857; Init recomputes it from
        /// the scale it receives.
        /// </summary>
        public static float scaleUnitsBuilderObjects = 1 / BUILD_LIB_SCALE;
        public static bool showDebugHud = false;
        public static bool showInvisibleObjects = false;
        public static bool showModelBoxes = false;
        public static bool showCollisionBoxes = false;
        public static bool showWireFramesObjects = false;
        public static bool showWireFramesTerrain = false;

        /// <summary>
        /// One shared generator, so all callers draw from the same sequence.
        /// </summary>
        public static System.Random random = new System.Random();

        // content loader lock object for thread-safe content loading 
        public static object lockGDILoadContent = new object();

        /// <summary>
        /// Set by InitGraphic; null until it has run.
        /// </summary>
        public static  GraphicsDevice device;
        public static  ContentManager content;
        public static ContentManager mapContent;
        public static Rectangle titleSafeArea;
        public static float titleSafeAreaScale = 0;

        // Global Base effect
        public static BasicEffect effectMapBuilder;

        // Initial Function of the GameLib
        public static void Init(float scaleUnits, bool mapBulderProject)
        {
            NorroFenLib.scaleUnits = scaleUnits;
            NorroFenLib.scaleUnitsBuilderObjects = scaleUnits / BUILD_LIB_SCALE;
        }

        // Initial Function of the Graphic Library
        public static void InitGraphic(GraphicsDevice device, ContentManager content, ContentManager mapContent)
        {
            NorroFenLib.device = device;
            NorroFenLib.content = content;
            NorroFenLib.mapContent = mapContent;
            // A titleSafeAreaScale of 0 marks the safe area as not yet measured, so only the first
            // InitGraphic call computes it. A 1152-wide safe area in a 1280-wide viewport gives
            // 0.9.
            if (titleSafeAreaScale == 0)
            {
                titleSafeArea = device.Viewport.TitleSafeArea;
                titleSafeAreaScale = (float)titleSafeArea.Width / (float)device.Viewport.Width;
            }

            // A new BasicEffect is created on every InitGraphic call.
            effectMapBuilder = new BasicEffect(device);
        }

        // Helper to allow only one Thread Action
        public static Texture2D LoadTextureThreadSafe(ContentManager content, string contentName)
        {
            Texture2D retContent;
            // Enter and Exit in try/finally act like a lock block: only one of these helpers loads
            // at a time, and the lock is released even when Load throws.
            Monitor.Enter(lockGDILoadContent);
            try
            {
                retContent = content.Load<Texture2D>(contentName);
            }
            finally
            {           
                Monitor.Exit(lockGDILoadContent);
            }
            // Gives up the rest of the time slice after releasing the lock, letting a waiting
            // loader thread run.
            Thread.Sleep(0);
            return retContent;
        }

        // Helper to allow only one Thread Action
        public static Model LoadModelThreadSafe(ContentManager content, string contentName)
        {
            Model retContent;
            // Same pattern as LoadTextureThreadSafe and the same lock object, so texture, model,
            // sound, font and effect loads all exclude each other.
            Monitor.Enter(lockGDILoadContent);
            try
            {
                retContent = content.Load<Model>(contentName);
            }
            finally
            {
                Monitor.Exit(lockGDILoadContent);
            }
            Thread.Sleep(0);
            return retContent;
        }

        // Helper to allow only one Thread Action
        public static SoundEffect LoadSoundThreadSafe(ContentManager content, string contentName)
        {
            SoundEffect retContent;
            Monitor.Enter(lockGDILoadContent);
            try
            {
                retContent = content.Load<SoundEffect>(contentName);
            }
            finally
            {
                Monitor.Exit(lockGDILoadContent);
            }
            Thread.Sleep(0);
            return retContent;
        }

        // Helper to allow only one Thread Action
        public static SpriteFont LoadSpriteFontThreadSafe(ContentManager content, string contentName)
        {
            SpriteFont retContent;
            Monitor.Enter(lockGDILoadContent);
            try
            {
                retContent = content.Load<SpriteFont>(contentName);
            }
            finally
            {
                Monitor.Exit(lockGDILoadContent);
            }
            Thread.Sleep(0);
            return retContent;
        }

        // Helper to allow only one Thread Action
        public static Effect LoadEffectThreadSafe(ContentManager content, string contentName)
        {
            Effect retContent;
            Monitor.Enter(lockGDILoadContent);
            try
            {
                retContent = content.Load<Effect>(contentName);
            }
            finally
            {
                Monitor.Exit(lockGDILoadContent);
            }
            Thread.Sleep(0);
            return retContent;
        }

        // Save an vector to a binary stream with scaling
        public static void VectorToStream(BinaryWriter binaryWriter, ref Vector2 vector, float scale)
        {
            // Division on write and multiplication on read undo each other: X = 700 with scale 350
            // writes 2, and reading with scale 350 gives 700 again.
            binaryWriter.Write(vector.X / scale);
            binaryWriter.Write(vector.Y / scale);
        }

        // Load an vector from a binary stream with scaling
        public static void VectorFromStream(BinaryReader binaryReader, ref Vector2 vector, float scale = 1f)
        {
            // Reads must follow the write order X then Y, each a 4-byte float; the default scale
            // of 1 returns the stored values unchanged.
            vector.X = binaryReader.ReadSingle();
            vector.X *= scale;
            vector.Y = binaryReader.ReadSingle();
            vector.Y *= scale;
        }

        // Save an vector to a binary stream with scaling
        public static void VectorToStream(BinaryWriter binaryWriter, ref Vector3 vector, float scale)
        {
            // Writes X, Y and Z in that order, each divided by scale.
            binaryWriter.Write(vector.X / scale);
            binaryWriter.Write(vector.Y / scale);
            binaryWriter.Write(vector.Z / scale);
        }

        // Load an vector from a binary stream with scaling
        public static void VectorFromStream(BinaryReader binaryReader, ref Vector3 vector, float scale = 1f)
        {
            // Reads three floats in X, Y, Z order, so the data must come from the Vector3 writer.
            vector.X = binaryReader.ReadSingle();
            vector.X *= scale;
            vector.Y = binaryReader.ReadSingle();
            vector.Y *= scale;
            vector.Z = binaryReader.ReadSingle();
            vector.Z *= scale;
        }

        // Save an vector to a binary stream with scaling
        public static void VectorToStream(BinaryWriter binaryWriter, ref Vector4 vector, float scale)
        {
            // Writes X, Y, Z and W in that order, each divided by scale.
            binaryWriter.Write(vector.X / scale);
            binaryWriter.Write(vector.Y / scale);
            binaryWriter.Write(vector.Z / scale);
            binaryWriter.Write(vector.W / scale);
        }

        // Load an vector from a binary stream with scaling
        public static void VectorFromStream(BinaryReader binaryReader, ref Vector4 vector, float scale = 1f)
        {
            // Reads four floats in X, Y, Z, W order; mixing vector sizes between writer and reader
            // shifts every later value in the stream.
            vector.X = binaryReader.ReadSingle();
            vector.X *= scale;
            vector.Y = binaryReader.ReadSingle();
            vector.Y *= scale;
            vector.Z = binaryReader.ReadSingle();
            vector.Z *= scale;
            vector.W = binaryReader.ReadSingle();
            vector.W *= scale;
        }
        
    }
}
