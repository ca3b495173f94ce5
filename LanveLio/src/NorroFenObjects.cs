/*
 * Represents one model placed on a map, together with its transform, render flags and optional
 * collision shape, plus a small holder for per-player viewport data. An object is built either
 * from explicit values or from a binary record, and both paths end in InitGameObject, which loads
 * the model, sets the flags, creates the collision object and then fills the world matrix and draw
 * bounds. AddToMemoryStream writes the same record layout that the reading constructor consumes.
 * The parameterless constructor leaves model and modelTransform null, so such an object must be
 * filled by ShowCopyTo or InitGameObject before it is drawn. Drawing pushes per-object lighting,
 * fog and transforms into every BasicEffect or SkinnedEffect of the model before each mesh is
 * drawn.
 */
#region NAMESPACES
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;
using Microsoft.Xna.Framework.Content;
#endregion USING

namespace LanveLio
{
    #region NorroFenObject... (GameObject)
	/// <summary>
	/// Mapmesh
	/// </summary>
	public class NorroFenObject : NorroFenMapBase, IDisposable
	{
        #region VARIABLES
        /// <summary>
        /// Unique number taken from the static idcounter in InitGameObject; ShowCopyTo copies it,
        /// so a copy shares its source's identity.
        /// </summary>
        public int identity;
        public string displayName;
        public string contentName;

        public Model model;        
        
        private bool objectVisible;
        private bool objectCollision;
        private bool objectSlideUpValid;
        private bool objectCullNone;

        public GAMEOBJECT_TYPE typeOfObject;
        /// <summary>
        /// Either -1 or a non-negative value; the reading constructor maps any other negative to
        /// -1, and ObjectHardness exposes it scaled by ten.
        /// </summary>
        private float objectHardness;
        public bool useEmessiveColor;

        public bool useFogEffect;
        public float fogStart;
        public float fogEnd;

        public static float fogGlobalStart;
        public static float fogGlobalEnd;

        /// <summary>
        /// Absolute bone transforms of the model, indexed by a mesh's ParentBone.Index and
        /// multiplied in front of the world matrix when drawing.
        /// </summary>
        private Matrix[] modelTransform;

        public NorroFenCollisionObject collision;
        public Matrix worldMatrix;

        
        public BoundingSphere drawBoundingSphere;
        public BoundingBox drawBoundingBox;

        public Matrix worldRenderMatrix;
        public Matrix[] skeletonRenderMatrix;
        public Matrix[] skeletonMatrix;
        public SvSpawnPoint spawnPoint;

        public static int idcounter = 0;

        public Vector3 position = Vector3.Zero;
        public Vector3 rotation = Vector3.Zero;
        private Vector3 scale = Vector3.One;
        /// <summary>
        /// Scale actually used for rendering and collision: the stored scale times
        /// NorroFenLib.scaleUnitsBuilderObjects. The Scale setter keeps the two in step.
        /// </summary>
        public Vector3 scaleVector = Vector3.One;

        private bool selected;
        public Vector3 emessiveColor = Color.Black.ToVector3();

        public Vector3 fogColor = Color.Black.ToVector3();
        
        /// <summary>
        /// Extra per-axis factor applied to scaleVector only when a PLAYER_ELLIPSE collision shape
        /// is built.
        /// </summary>
        public Vector3 collScaleMatrix = Vector3.One;

        private bool objectPerPixelLight = true;
        private float specularPower = 16;

        public static bool useGlobalFogEffect = false;
        public static Vector3 fogGlobalColor = Color.Black.ToVector3();

        public static bool effectUpdated = false;
        public static object lockRenderData = new object();
        #endregion VARIABLES

        public NorroFenObject()
        {
        }       

        /// <summary>
        /// Builds an object with zero rotation and uniform scale; passing -1 as properties makes
        /// InitGameObject pick the flags from the object type.
        /// </summary>
        public NorroFenObject(ContentManager content, string displayName, string contentName, Vector3 position, float scale, GAMEOBJECT_TYPE typeOfObject, float objectHardness, float specularPower)
        {
            InitGameObject(content, displayName, contentName, position, Vector3.Zero, Vector3.One * scale, typeOfObject, -1, objectHardness, specularPower);
        }

        /// <summary>
        /// Reads one record in this order: display name, content name, position, rotation and scale
        /// as nine floats, then a type byte, a specular byte and two unused bytes, the hardness
        /// float and a 32-bit property mask. The order must match AddToMemoryStream.
        /// </summary>
        public NorroFenObject(ContentManager content, BinaryReader binaryReader)
		{
            this.position = Vector3.Zero;
            this.rotation = Vector3.Zero;
            this.scale = Vector3.One;
            scaleVector = Vector3.One;

            objectPerPixelLight = true;
            this.specularPower = 16;
            emessiveColor = Color.Black.ToVector3();    
            fogColor = Color.Black.ToVector3();
            collScaleMatrix = Vector3.One;

            String displayName, contentName;
            Vector3 position = Vector3.Zero;
            Vector3 rotation = Vector3.Zero;
            Vector3 scale = Vector3.One;

            displayName = binaryReader.ReadString();
            contentName = binaryReader.ReadString();

            position.X = binaryReader.ReadSingle();
            position.Y = binaryReader.ReadSingle();
            position.Z = binaryReader.ReadSingle();

            rotation.X = binaryReader.ReadSingle();
            rotation.Y = binaryReader.ReadSingle();
            rotation.Z = binaryReader.ReadSingle();

            scale.X = binaryReader.ReadSingle();
            scale.Y = binaryReader.ReadSingle();
            scale.Z = binaryReader.ReadSingle();

            GAMEOBJECT_TYPE typeOfObject = (GAMEOBJECT_TYPE)binaryReader.ReadByte();
            // Byte 0 means "not set" and becomes the default 16, while 255 is the encoding for a
            // power of 0; AddToMemoryStream writes 0 as 255 for that reason. Example: byte 40
            // gives 40, byte 0 gives 16, byte 255 gives 0.
            float specularPower = binaryReader.ReadByte();
            if (specularPower == 0)
                specularPower = 16;
            else if (specularPower == 255)
                specularPower = 0;
            // The two bytes after the specular power are skipped; the writer fills them with
            // zeros.
            binaryReader.ReadByte();
            binaryReader.ReadByte();

            // read object hardness
            float objectHardness = binaryReader.ReadSingle();
            // Example: -0.5 becomes -1, while -1 and any value of 0 or more are kept.
            if (objectHardness < 0 && objectHardness != -1)
                objectHardness = -1;
            int properties = binaryReader.ReadInt32();

            InitGameObject(content, displayName, contentName, position, rotation, scale, typeOfObject, properties, objectHardness, specularPower);
        }

        /// <summary>
        /// The order of steps matters: the model must be loaded before the bone transforms are
        /// copied, position, scaleVector and the flags must be set before InitObjectCollision reads
        /// them, and buildBoundingSphere needs the collision object if one was made.
        /// </summary>
        public void InitGameObject(ContentManager content, string displayName, string contentName, Vector3 position, Vector3 rotation, Vector3 scale, GAMEOBJECT_TYPE typeOfObject, int properties, float objectHardness, float specularPower)
        {
            // The static counter is incremented before use, so the first object gets identity 1.
            idcounter++;
            identity = idcounter;
            this.displayName = displayName;
            this.contentName = contentName;

            lock (NorroFenLib.lockGDILoadContent)
            {
                // Loading is done under a shared lock. Scale is passed by ref, so the scale stored
                // below is whatever this call leaves in it.
                model = NorroFenMapBase.GetModelFromRecourceName(content, contentName, "Models/", ref scale);
            }            
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;            
            this.scaleVector = scale * NorroFenLib.scaleUnitsBuilderObjects;
            this.typeOfObject = typeOfObject;

            // read object hardness
            this.objectHardness = objectHardness;
            this.specularPower = specularPower;
            // A mask of -1 means "derive the flags from the object type". Every object starts
            // invisible, without collision, with slide-up allowed and with per-pixel lighting off,
            // and each case only turns on what it needs; types not listed keep those defaults.
            if (properties == -1)
            {
                
                objectVisible = false;
                objectCollision = false;
                objectSlideUpValid = true;
                objectCullNone = false;
                objectPerPixelLight = false;
                switch (typeOfObject)
                {
                    case GAMEOBJECT_TYPE.SPAWNPOINT:                        
                            break;
                    case GAMEOBJECT_TYPE.COLLISION:
                            objectVisible = true;
                            objectCollision = true;
                            break;
                    case GAMEOBJECT_TYPE.PLAYER_ELLIPSE:
                        objectVisible = true;
                        objectCollision = true;
                        break;                        
                    // With these defaults a COLLISION_BOX gets no collision flag, so
                    // InitObjectCollision builds its box shape only when the mask sets bit 2.
                    case GAMEOBJECT_TYPE.COLLISION_BOX:
                            break;
                    case GAMEOBJECT_TYPE.NO_COLLISION:
                            objectVisible = true;
                            break;
                    case GAMEOBJECT_TYPE.INVISIBLE:
                            objectCollision = true;
                            break;
                }
            }
            else
            {

                // Bit 1 visible, 2 collision, 4 slide-up allowed, 8 no back-face culling, 16
                // per-pixel lighting off. Example: a mask of 19 (1+2+16) gives a visible,
                // colliding object with per-vertex lighting.
                objectVisible = ((properties & 1) != 0);
                objectCollision = ((properties & 2) != 0);
                objectSlideUpValid = ((properties & 4) != 0);
                objectCullNone = ((properties & 8) != 0);
                objectPerPixelLight = ((properties & 16) != 0) ? false : true;
            }

            InitObjectCollision();

            modelTransform = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(modelTransform);

            UpdatePosition();

            buildBoundingSphere();
        }

        /// <summary>
        /// Copies this object's state into newObject at a new position. Model, skeleton matrix
        /// arrays and the world matrix are shared or copied unchanged, modelTransform gets its own
        /// array, and the collision object is rebuilt at the new position. The world matrix and
        /// draw bounds are copied as they are, so they still describe the old position until the
        /// copy updates them.
        /// </summary>
        public void ShowCopyTo(NorroFenObject newObject, ref Vector3 position)
        {
            newObject.identity = identity;
            newObject.displayName = displayName;
            newObject.contentName = contentName;
            newObject.model = model;
            newObject.position = position;
            newObject.rotation = rotation;
            
            newObject.scale = scale;
            newObject.scaleVector = scaleVector;
            newObject.objectVisible = objectVisible;
            newObject.objectCollision = objectCollision;
            newObject.objectSlideUpValid = objectSlideUpValid;
            newObject.objectCullNone = objectCullNone;
            newObject.objectPerPixelLight = objectPerPixelLight;

            newObject.typeOfObject = typeOfObject;
            newObject.objectHardness = objectHardness;
            newObject.specularPower = specularPower;
            newObject.skeletonMatrix = skeletonMatrix;
            newObject.skeletonRenderMatrix = skeletonRenderMatrix;
            newObject.modelTransform = new Matrix[modelTransform.Length];
            modelTransform.CopyTo(newObject.modelTransform, 0);

            if (collision != null)
            {
                newObject.collision = new NorroFenCollisionObject(collision, position);
            }

            newObject.worldMatrix = worldMatrix;                
            newObject.drawBoundingSphere = drawBoundingSphere;
            newObject.drawBoundingBox = drawBoundingBox;
            newObject.worldRenderMatrix = worldRenderMatrix;            
        }
        
        /// <summary>
        /// Creates the collision shape only when the collision flag is set: an ellipse for
        /// PLAYER_ELLIPSE, a bounding box for COLLISION_BOX and a triangle mesh for every other
        /// type. It builds from the current position, scaleVector and rotation, so it must run
        /// after those are set.
        /// </summary>
        public void InitObjectCollision()
        {
            if (objectCollision)
            {
                switch (typeOfObject)
                {
                    case GAMEOBJECT_TYPE.PLAYER_ELLIPSE:
                        collision = new NorroFenCollisionObject(model, position, scaleVector*collScaleMatrix, rotation, COLLISION_TYPE.ELLIPSE, objectSlideUpValid, objectHardness);
                        break;                    
                    case GAMEOBJECT_TYPE.COLLISION_BOX:
                        collision = new NorroFenCollisionObject(model, position, scaleVector, rotation, COLLISION_TYPE.BOUNDBOX, objectSlideUpValid, objectHardness);
                        break;
                    default:
                        collision = new NorroFenCollisionObject(model, position, scaleVector, rotation, COLLISION_TYPE.MESH_TRIANGLES, objectSlideUpValid, objectHardness);
                        break;
                }
            }
        }

        /// <summary>
        /// Takes the draw bounds from the collision object when one exists. Otherwise it calculates
        /// them from the model; the two lists are only scratch space for that call, and the results
        /// are shifted by position here.
        /// </summary>
        public void buildBoundingSphere()
        {
            if (collision != null)
            {
                drawBoundingSphere = collision.boundingSphere;
                drawBoundingBox = collision.boundingBox;
            }
            else
            {
                List<Vector3> vectorList = new List<Vector3>();
                List<SvTriangle> tempTriangleList = new List<SvTriangle>();  
                NorroFenCollisionObject.BoundingCalculate(model, ref position, ref scaleVector, ref rotation, objectSlideUpValid, objectHardness, vectorList, tempTriangleList, ref drawBoundingBox, ref drawBoundingSphere);
                drawBoundingSphere.Center += position;
                drawBoundingBox.Min += position;
                drawBoundingBox.Max += position;
            }
        }

        /// <summary>
        /// Registers the collision object once in the static list of moving collisions, since the
        /// IndexOf check skips it when it is already there, and attaches the hit callbacks only on
        /// that first registration.
        /// </summary>
        public void AddMoveObjectCollision(object movingObject, ObjectHitByBulletCallBack objectHitByBulletCallBack, BulletOwnerHitObjectCallBack bulletOwnerHitObjectCallBack)
        {
            if (objectCollision && collision != null && (NorroFenCollisionObject.listMoveCollisions.IndexOf(collision) == -1))
            {
                NorroFenCollisionObject.listMoveCollisions.Add(collision);
                collision.SetHitCallBack(movingObject, objectHitByBulletCallBack, bulletOwnerHitObjectCallBack);
            }
        }

        /// <summary>
        /// Removes the collision object from the static moving list; nothing happens without
        /// collision or when it was never added.
        /// </summary>
        public void RemoveMoveObjectCollision()
        {
            if (objectCollision && collision != null)
            {
                NorroFenCollisionObject.listMoveCollisions.Remove(collision);
            }
        }

        /// <summary>
        /// Moves the object and the eye along the object's own orientation: the object moves by 0.8
        /// of runRelativPos plus relObjectPosAdjust, the eye by the full runRelativPos. Example:
        /// with zero rotation and runRelativPos (0,0,1), position gains 0.8 on Z and eyePosition 1.
        /// The HUD offset is translated first, before scale, rotation and position, so it is
        /// applied in model space.
        /// </summary>
        public void UpdatePositionRunning(ref Vector3 runRelativPos, ref Vector3 relObjectPosAdjust, ref Vector3 weaponHudModelAdjust, ref Vector3 eyePosition)
        {
            Matrix rotationYawPitchRoll = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
            position += Vector3.Transform(runRelativPos*0.8f + relObjectPosAdjust, rotationYawPitchRoll);
            eyePosition += Vector3.Transform(runRelativPos, rotationYawPitchRoll);
            worldMatrix = Matrix.CreateTranslation(weaponHudModelAdjust);                   
            worldMatrix *= Matrix.CreateScale(scaleVector) * rotationYawPitchRoll * Matrix.CreateTranslation(position);     
        }

        /// <summary>
        /// Builds the world matrix from scale, then yaw (rotation.Y), pitch (rotation.X) and roll
        /// (rotation.Z), then position; the property setters call this after each change.
        /// </summary>
        public void UpdatePosition()
        {
            worldMatrix = Matrix.CreateScale(scaleVector) * Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z) * Matrix.CreateTranslation(position);           
        }

        /// <summary>
        /// Adds a yaw offset to the world matrix only; the stored rotation is left unchanged.
        /// </summary>
        public void UpdatePositionAddLeftRight(float playerRotationLeftRight)
        {
            worldMatrix = Matrix.CreateScale(scaleVector) * Matrix.CreateFromYawPitchRoll(rotation.Y+playerRotationLeftRight, rotation.X, rotation.Z) * Matrix.CreateTranslation(position);
        }

        /// <summary>
        /// Adds a pitch offset to the world matrix only; the stored rotation is left unchanged.
        /// </summary>
        public void UpdatePositionAddUpDown(float playerRotationUpDown)
        {
            worldMatrix = Matrix.CreateScale(scaleVector) * Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X + playerRotationUpDown, rotation.Z) * Matrix.CreateTranslation(position);
        }

        /// <summary>
        /// Orients the object so its forward axis follows pointVector with Vector3.Up as the up
        /// direction, keeping the scale.
        /// </summary>
        public void UpdatePositionPointAtVector(Vector3 pointVector)
        {
            worldMatrix = Matrix.CreateScale(scaleVector) * Matrix.CreateWorld(position, pointVector, Vector3.Up);
        }

        /// <summary>
        /// A forward exactly equal to Vector3.Down is parallel to the Up vector used below, which
        /// leaves CreateWorld without a usable cross product, so X is nudged by 0.001. pointVector
        /// is passed by ref, so the nudge also changes the caller's vector. upVector is given in
        /// the local frame of that direction and turned into world space before use.
        /// </summary>
        public void UpdatePositionPointAtVector(ref Vector3 pointVector, ref Vector3 upVector)
        {
            if (pointVector == Vector3.Down)
            {
                pointVector.X = pointVector.X + 0.001f;                
            }            
            worldMatrix = Matrix.CreateScale(scaleVector) * Matrix.CreateWorld(position, pointVector, Vector3.TransformNormal(upVector, Matrix.CreateWorld(Vector3.Zero, pointVector, Vector3.Up)));
        }

        public bool ObjectVisible
		{
			get	{ return objectVisible; }
			set { objectVisible = value; }
		}

        public bool ObjectCollision
        {
            get { return objectCollision; }
            set { objectCollision = value; }
        }

		public bool ObjectSlideUpValid
		{
			get	{ return objectSlideUpValid; }
			set { objectSlideUpValid = value; }
		}

		public bool ObjectCullNone
		{
			get	{ return objectCullNone; }
			set { objectCullNone = value; }
		}
        
        public bool ObjectPerPixelLight
        {
            get { return objectPerPixelLight; }
            set { objectPerPixelLight = value; }
        }
        
        /// <summary>
        /// Exposes hardness as an integer ten times the stored value, truncated. Example: 0.35
        /// reads as 3, and setting 7 stores 0.7. Any negative value reads as -1, and setting -1
        /// stores -1 unscaled.
        /// </summary>
        public int ObjectHardness
        {
            get 
            {
                if (objectHardness < 0)
                {
                    return -1;
                }
                return (int)(objectHardness*10);
                
            }
            set
            {
                if (value == -1)
                {
                    objectHardness = value;
                }
                else
                {
                    objectHardness = value / 10f;
                }
            }
        }
        
        public int SpecularPower
        {
            get { return (int)specularPower; }
            set { specularPower = value; }
        }

        /// <summary>
        /// Setting the scale updates scaleVector and the world matrix but not the collision object
        /// or draw bounds.
        /// </summary>
        public Vector3 Scale
		{
			get	{ return scale; }
			set { scale = value; scaleVector = scale*NorroFenLib.scaleUnitsBuilderObjects; UpdatePosition(); }
		}

        public Vector3 Rotation
        {
            get { return rotation; }
            set { rotation = value; UpdatePosition();  }
        }

        public float RotationY
        {
            get { return rotation.Y; }
            set { rotation.Y = value; UpdatePosition(); }
        }

        /// <summary>
        /// Setting the position rebuilds only the world matrix; collision and draw bounds keep
        /// their old location.
        /// </summary>
        public Vector3 Position
		{
			get	{ return position; }
			set { position = value; UpdatePosition(); }
		}

        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }        
        
        /// <summary>
        /// Writes the record read by the binary constructor. Per-pixel lighting is stored inverted
        /// in bit 16, so a set bit means it is off, and a specular power of 0 is written as 255
        /// because a 0 byte reads back as 16.
        /// </summary>
        public void AddToMemoryStream(BinaryWriter binaryWriter)
        {
            int properties = 0;
            properties |= (objectVisible ? 1 : 0);
            properties |= (objectCollision ? 2 : 0);
            properties |= (objectSlideUpValid ? 4 : 0);
            properties |= (objectCullNone ? 8 : 0); 
            properties |= (objectPerPixelLight ? 0 : 16); 
            
            binaryWriter.Write(displayName);
            binaryWriter.Write(contentName);
            binaryWriter.Write(position.X);
            binaryWriter.Write(position.Y);
            binaryWriter.Write(position.Z);
            binaryWriter.Write(rotation.X);
            binaryWriter.Write(rotation.Y);
            binaryWriter.Write(rotation.Z);
            binaryWriter.Write(scale.X);
            binaryWriter.Write(scale.Y);
            binaryWriter.Write(scale.Z);
            binaryWriter.Write((byte)typeOfObject);

            if (specularPower == 0)
                binaryWriter.Write((byte)255);
            else
                binaryWriter.Write((byte)specularPower);
            binaryWriter.Write((byte)0);
            binaryWriter.Write((byte)0);

            binaryWriter.Write(objectHardness);
            binaryWriter.Write(properties); // 4 byte
        }

        /// <summary>
        /// Draws with the object's own world matrix.
        /// </summary>
        public void DrawGameObject(ref Matrix viewMatrix, ref Matrix projectionMatrix)
        {
            DrawGameObject(ref worldMatrix, ref viewMatrix, ref projectionMatrix);            
        }

        /// <summary>
        /// Returns early for invisible objects unless NorroFenLib.showInvisibleObjects is set.
        /// Every property is written on each draw because the effects belong to the model and may
        /// be shared with other objects using the same model. Effects that are neither BasicEffect
        /// nor SkinnedEffect are left as they are, but their mesh is still drawn.
        /// </summary>
        public void DrawGameObject(ref Matrix worldMatrix, ref Matrix viewMatrix, ref Matrix projectionMatrix)
		{
            if (!objectVisible && !NorroFenLib.showInvisibleObjects)
            {
                return;
            }

			// Set cullmode
			if (objectCullNone == true)
			{
				// Back faces are drawn for this object only; culling is set back to
				// counter-clockwise after all meshes are drawn.
				NorroFenLib.device.RasterizerState = RasterizerState.CullNone;
			}

			// Draw the model.
			foreach (ModelMesh mesh in model.Meshes)
			{				                
                foreach (Effect currentEffect in mesh.Effects)
                {
                    if (currentEffect is BasicEffect)
                    {
                        BasicEffect effect = (currentEffect as BasicEffect);
                        // The lighting switch, direction, ambient and base colors come from values
                        // not declared in this class and are shared by all objects.
                        effect.LightingEnabled = enableLightning;
                        effect.PreferPerPixelLighting = objectPerPixelLight;
                        effect.DiffuseColor = Vector3.One;
                        effect.SpecularColor = new Vector3(0.25f);
                        effect.SpecularPower = specularPower;
                        effect.DirectionalLight0.Enabled = true;
                        effect.DirectionalLight0.Direction = lightDirection;

                        // The emissive color is set only when enabled. Otherwise it is reset to
                        // black, since effects are shared with other draws of the same model.
                        if (useEmessiveColor == true)
                        {
                            effect.EmissiveColor = emessiveColor;
                        }
                        else
                        {
                            effect.EmissiveColor = Vector3.Zero;
                        }

                        // Per-object fog has priority, then the static global fog; otherwise fog
                        // is switched off.
                        if (useFogEffect == true)
                        {
                            effect.FogColor = fogColor;
                            effect.FogStart = fogStart;
                            effect.FogEnd = fogEnd;
                            effect.FogEnabled = true;
                        }
                        else if (useGlobalFogEffect)
                        {
                            effect.FogColor = fogGlobalColor;
                            effect.FogStart = fogGlobalStart;
                            effect.FogEnd = fogGlobalEnd;
                            effect.FogEnabled = true;
                        }
                        else
                        {                            
                            effect.FogEnabled = false;                             
                        }

                        effect.Alpha = 1.0f;

                        effect.AmbientLightColor = ambientColor;
                        effect.DirectionalLight0.DiffuseColor = lightBaseColor;
                        effect.DirectionalLight0.SpecularColor = lightBaseColor;

                        // The mesh's absolute bone transform is applied before the object's world
                        // matrix, placing each mesh correctly inside the model.
                        effect.World = modelTransform[mesh.ParentBone.Index] * worldMatrix;
                        effect.View = viewMatrix;
                        effect.Projection = projectionMatrix;
                    }
                    else if (currentEffect is SkinnedEffect)
                    {
                        // Skinned meshes set no emissive color and ignore per-object fog; only the
                        // global fog setting applies to them.
                        SkinnedEffect effect = (currentEffect as SkinnedEffect);
                        effect.PreferPerPixelLighting = objectPerPixelLight;
                        effect.DiffuseColor = Vector3.One;
                        effect.SpecularColor = new Vector3(0.25f);
                        effect.SpecularPower = specularPower;
                        effect.DirectionalLight0.Enabled = true;
                        effect.DirectionalLight0.Direction = lightDirection;
                        if (useGlobalFogEffect)
                        {
                            effect.FogColor = fogGlobalColor;
                            effect.FogStart = fogGlobalStart;
                            effect.FogEnd = fogGlobalEnd;
                            effect.FogEnabled = true;
                        }
                        else
                        {                            
                            effect.FogEnabled = false;                             
                        }

                        effect.Alpha = 1.0f;

                        effect.AmbientLightColor = ambientColor;
                        effect.DirectionalLight0.DiffuseColor = lightBaseColor;
                        effect.DirectionalLight0.SpecularColor = lightBaseColor;
                        // Bone matrices come from skeletonRenderMatrix, which must be filled
                        // before a skinned model is drawn.
                        effect.SetBoneTransforms(skeletonRenderMatrix);

                        effect.World = modelTransform[mesh.ParentBone.Index] * worldMatrix;
                        effect.View = viewMatrix;
                        effect.Projection = projectionMatrix;
                    }
                }
				mesh.Draw();				
			}

			// Set back cullmode
			if (objectCullNone == true)
			{
				NorroFenLib.device.RasterizerState = RasterizerState.CullCounterClockwise;
			}
		}

        #region Dispose
        /// <summary>
        /// The finalizer is only necessary if the subclass will have unmanaged resources.  This tells the garbage
        /// collector there is more work to be done so the finalizer doesn't get suppressed.
        /// It is not thread safe and may be called by the garbage collector thread.
        /// DO NOT acquire an exclusive lock in a finalizer
        /// </summary>
        ~NorroFenObject()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        /// <summary>
        /// Will ensure dispose is called on object when this object's public Dispose function is called
        /// </summary>
        public void Dispose()
        {
            // References are cleared before Dispose(true), so the object cannot be drawn
            // afterwards.
            model = null;
            collision = null;            
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This will be called under normal circumstances and during finalization.  In all circumstances, it is assumed
        /// that the caller have already acquired all necessary locks to ensure thread safety.
        /// 'disposing' will be false when finalizer (not public Dispose) invoked this function.  This signals that any
        /// references to other managed objects are not guaranteed to be valid and should not be referenced.  It is also
        /// safe to assume that no other thread is referencing this object
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed path does anything, and it takes the lock on this object without
            // releasing any resources.
            if (disposing)
            {
                // Dispose of managed resources only if disposing = true
                lock (this)
                {
                    
                }
            }
        }

        #endregion Dispose
	}
    #endregion NorroFenObject... (GameObject)
    #region SvPlayerViewPort
    /// <summary>
    /// Holds the viewport rectangle, safe area, aspect ratio, view angle and scale for one player's
    /// view; the constructor stores each value as given.
    /// </summary>
    public class SvPlayerViewPort
    {
        public Rectangle viewPort;
        public Rectangle safeArea;
        public float aspectRation;
        public float viewAngle;
        public Vector2 viewPortScale;        

        public SvPlayerViewPort(Rectangle viewPort, Rectangle safeArea, float aspectRation, float viewAngle, Vector2 viewPortScale)
        {
            this.viewPort = viewPort;
            this.safeArea = safeArea;
            this.aspectRation = aspectRation;
            this.viewAngle = viewAngle;
            this.viewPortScale = viewPortScale;
        }
    }
    #endregion SvPlayerViewPort
}
