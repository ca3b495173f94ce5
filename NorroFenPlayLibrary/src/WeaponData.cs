/*
 * Describes one weapon. Its constructor copies the tuning values (ammo, damage, precision, sounds,
 * flash, vibration), then uses the ContentManager to load the HUD model, the animation model,
 * optional lighting and muzzle-flash textures and an optional add-on model. Placement matrices for
 * the animation model, the flash texture and the add-on are derived once from scale, rotation and
 * offset values. When the HUD model carries SkinningData, an AnimationPlayer is started and its
 * skin transforms seed the model's skeleton arrays. All loading happens inside the constructor, so
 * building a WeaponData blocks until every asset is loaded.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using LanveLio;

using SkinnedModel;

namespace NorroFenPlayLibrary
{
	/// <summary>
	/// As a struct, copying a WeaponData copies references to the same model, texture and animation
	/// objects, so changes made through one copy show in every copy.
	/// </summary>
	public struct WeaponData
	{
		public WEAPONITEM modelEnum;
		public WEAPONTYPE weaponType;
		public string modelDisplayName;
		public int rankLevel;
		public string modelContentName;
		public string textureContentName;
		public Vector3 weaponHudRelPos;
		public Vector3 weaponHudScopePos;
		public Vector3 weaponHudModelAdjust;
		public float modelAddScale;
		public Vector3 weaponAddRelPos;
		public Vector3 weaponAddRotation;
		public string shootSound;
		public string reloadSound;
		public float realoadTime;
		public float soundVolume;
		public MODELITEM modelBullet;
		public bool scopeAble;
		public int scopeEquiped;
		public int bulletLoadedCount;
		public int bulletSpareCount;
		public Int16 bulletDamage;
		public int clusterCount;
		public float fireSpeedRate;
		public float precisionWeaponUnScoped;
		public float precisionWeaponScoped;
		public float shootMaxAngle;
		public float animMaxKickPos;
		public Vector2 flashNormal;
		public Vector2 flashScope;
		public float flashScale;
		public string modelAnimation;
		public float modelAnimScale;
		public Vector3 modelAnimRelPos;
		public Vector3 modelAnimRelRot;
		/// <summary>
		/// These four flash values are private, so no code outside this struct can read them; the
		/// constructor uses the matching parameters to load the flash texture and build
		/// weaponFlashAnimMatrix.
		/// </summary>
		string textureFlashContentName;
		float textureFlashAnimScale;
		Vector3 textureFlashAnimRelPos;
		Vector3 textureFlashAnimRelRot;
		public float vibrationTime;
		public float vibrationLowAmp;
		public float vibrationHighAmp;

		// Information about the relative matrix from player weapon bone to blender model weapon
		public NorroFenObject weaponAnimObject;
		public Matrix weaponAnimMatrix;
		public Texture2D weaponFlashAnimTexture;
		public Matrix weaponFlashAnimMatrix;
		public NorroFenObject weaponHudObject;			// Model information of weapon that player has
		public NorroFenObject weaponHudAddObject;			// Model information about weapon scope, hammer etc
		public Matrix weaponAddMatrix;					// relative matrix from player weapon bone to weapon scope or hammer

		public Texture2D weaponTexture;						// one channel texture for weapon lighting effect. used in effect.material = specular reflection

		public SkinningData animationSkinWeaponData; // Animation data for the player's weapon full body soldier animation
		public AnimationPlayer animationWeaponPlayer;// Current animation position for the player's weapon full body animation

		/// <summary>
		/// Index of the first HUD model bone named modelAddJointName; it stays 0 when there is no
		/// add-on model or no bone matches.
		/// </summary>
		public int armBoneIndex;

		/// <summary>
		/// Parameters map onto the fields of the same name, except DisplayName, which is stored as
		/// modelDisplayName and used as the loaded objects' name, and modelAddContentName and
		/// modelAddJointName, which only drive the add-on load and the bone search.
		/// </summary>
		public WeaponData(ContentManager content,
			WEAPONITEM modelEnum,
			WEAPONTYPE weaponType,
			string DisplayName,
			int rankLevel,
			string modelContentName,
            string textureContentName,
			Vector3 weaponHudRelPos, 
			Vector3 weaponHudScopePos, 
			Vector3 weaponHudModelAdjust, 
			string modelAddContentName, 
			string modelAddJointName, 
			float modelAddScale, 
			Vector3 weaponAddRelPos, 
			Vector3 weaponAddRotation,
			string shootSound,
			string reloadSound,
			float realoadTime,
			float soundVolume,
			MODELITEM modelBullet,
			bool scopeAble,
			int scopeEquiped,
			int bulletLoadedCount,
			int bulletSpareCount,
			Int16 bulletDamage,
			int clusterCount,
			float fireSpeedRate,
			float precisionWeaponUnScoped,
			float precisionWeaponScoped,
			float shootMaxAngle,
			float animMaxKickPos,
			Vector2 flashNormal,
			Vector2 flashScope,
			float flashScale,
			string modelAnimation,
			float modelAnimScale,
			Vector3 modelAnimRelPos,
			Vector3 modelAnimRelRot,
			String textureFlashContentName,
			float textureFlashAnimScale,
			Vector3 textureFlashAnimRelPos,
			Vector3 textureFlashAnimRelRot,
			float vibrationTime,
			float vibrationLowAmp,
			float vibrationHighAmp)
		{
			this.modelEnum = modelEnum;
			this.weaponType = weaponType;

            this.modelDisplayName = DisplayName;
            this.rankLevel = rankLevel;   
			this.modelContentName = modelContentName;
			this.textureContentName = textureContentName;

			this.weaponHudRelPos = weaponHudRelPos;
			this.weaponHudScopePos = weaponHudScopePos;
			this.weaponHudModelAdjust = weaponHudModelAdjust;
			this.modelAddScale = modelAddScale;

			this.weaponAddRelPos = weaponAddRelPos;
			this.weaponAddRotation = weaponAddRotation;

			this.shootSound = shootSound;
			this.reloadSound = reloadSound;
			this.realoadTime = realoadTime;
			this.soundVolume = soundVolume;

			this.modelBullet = modelBullet;

			this.scopeAble = scopeAble;
			this.scopeEquiped = scopeEquiped;

			this.bulletLoadedCount = bulletLoadedCount;
            this.bulletSpareCount = bulletSpareCount;
			this.bulletDamage = bulletDamage;

			this.clusterCount = clusterCount;

			this.fireSpeedRate = fireSpeedRate;

			this.precisionWeaponUnScoped = precisionWeaponUnScoped;
			this.precisionWeaponScoped = precisionWeaponScoped;

			// Stored in radians; for example, an argument of 5 becomes about 0.0873.
			this.shootMaxAngle = MathHelper.ToRadians(shootMaxAngle);

			this.animMaxKickPos = animMaxKickPos;

			this.flashNormal = flashNormal;
			this.flashScope = flashScope;
			this.flashScale = flashScale;

			this.modelAnimation = modelAnimation;
			this.modelAnimScale = modelAnimScale;
			this.modelAnimRelPos = modelAnimRelPos;
			this.modelAnimRelRot = modelAnimRelRot;

			this.textureFlashContentName = textureFlashContentName;
			this.textureFlashAnimScale = textureFlashAnimScale;
			this.textureFlashAnimRelPos = textureFlashAnimRelPos;
			this.textureFlashAnimRelRot = textureFlashAnimRelRot;

			this.vibrationTime = vibrationTime;
			this.vibrationLowAmp = vibrationLowAmp;
			this.vibrationHighAmp = vibrationHighAmp;

			// HUD weapon model
			weaponHudObject = new NorroFenObject(content, DisplayName, modelContentName, Vector3.Zero, 1f, GAMEOBJECT_TYPE.ANY, -1, 16);
			// Sleep(0) hands the rest of the current time slice to any other ready thread between
			// the heavy loads.
			System.Threading.Thread.Sleep(0);
            
			// ANim Model
			weaponAnimObject = new NorroFenObject(content, DisplayName, modelAnimation, Vector3.Zero, 0.1f, GAMEOBJECT_TYPE.ANY, -1, 16);
			System.Threading.Thread.Sleep(0);
			// XNA uses row vectors, so this scales first, then rotates (yaw from Y, pitch from X,
			// roll from Z), then moves by modelAnimRelPos.
			weaponAnimMatrix = Matrix.CreateScale(modelAnimScale) 
					* Matrix.CreateFromYawPitchRoll(this.modelAnimRelRot.Y, this.modelAnimRelRot.X, this.modelAnimRelRot.Z)
					* Matrix.CreateTranslation(this.modelAnimRelPos);

			// Translation comes before scale here, so the offset is scaled too: an offset of
			// (1,0,0) with scale 2 ends at (2,0,0).
			weaponFlashAnimMatrix = Matrix.CreateTranslation(textureFlashAnimRelPos) 
				* Matrix.CreateScale(this.textureFlashAnimScale);

			// Scope Model
			this.weaponHudAddObject = null;
			// A struct constructor must assign every field before it returns, so these defaults
			// are set first and replaced only when the optional assets below exist.
			this.weaponAddMatrix = Matrix.Identity;

			this.weaponTexture = null;
			this.weaponFlashAnimTexture = null;

			// Only an exact empty string skips the load, which leaves weaponTexture null.
			if (textureContentName != "")
			{
				weaponTexture = NorroFenLib.LoadTextureThreadSafe(content, textureContentName);
			}

			// The same rule applies to the muzzle-flash texture: an empty name leaves
			// weaponFlashAnimTexture null.
			if (textureFlashContentName != "")
			{
				weaponFlashAnimTexture = NorroFenLib.LoadTextureThreadSafe(content, textureFlashContentName);
			}

			// Find Player Bone index where to attach weapon
			this.animationSkinWeaponData = null;
			this.animationWeaponPlayer = null;
			this.armBoneIndex = 0;

			// Only a model whose Tag is SkinningData gets an animation player; for any other model
			// the animation fields stay null.
			if (weaponHudObject.model.Tag != null && weaponHudObject.model.Tag is SkinningData)
			{
				animationSkinWeaponData = (SkinningData)weaponHudObject.model.Tag;

				// Starts the clip, computes world transforms from an identity root and then skin
				// transforms, giving the pose the skeleton arrays are seeded with.
				animationWeaponPlayer = new AnimationPlayer(animationSkinWeaponData);
				animationWeaponPlayer.StartClip();
				animationWeaponPlayer.UpdateWorldTransforms(Matrix.Identity, animationWeaponPlayer.boneTransforms);
				animationWeaponPlayer.UpdateSkinTransforms();

				// Both skeleton arrays are sized to the skin transform count and start as separate
				// copies of the same pose, so writing to one does not change the other.
				weaponHudObject.skeletonMatrix = new Matrix[animationWeaponPlayer.GetSkinTransforms().Length];
				animationWeaponPlayer.GetSkinTransforms().CopyTo(weaponHudObject.skeletonMatrix, 0);

				weaponHudObject.skeletonRenderMatrix = new Matrix[weaponHudObject.skeletonMatrix.Length];
				weaponHudObject.skeletonMatrix.CopyTo(weaponHudObject.skeletonRenderMatrix, 0);
			}

			// An empty add-on name means no add-on model: weaponHudAddObject stays null and
			// weaponAddMatrix stays Identity.
			if (modelAddContentName != "")
			{
				weaponHudAddObject = new NorroFenObject(content, "", modelAddContentName, Vector3.Zero, 1f, GAMEOBJECT_TYPE.ANY, -1, 16);

				// A linear search over the HUD model's bones; the break keeps the first match if
				// names repeat.
				for (int i=0; i<weaponHudObject.model.Bones.Count; i++)
				{
					if (weaponHudObject.model.Bones[i].Name == modelAddJointName)
					{
						armBoneIndex = i;

						//
						// The bone relative transforms are contained in the Bones collection on the Model, in the form of ModelBone objects.
						// Each bone has a Transform matrix, which is a copy of the original transform used to position the bone.
						//
						weaponAddMatrix *= weaponHudObject.model.Bones[i].Transform;
						break;
					}
				}

				// Scales first, then applies yaw, pitch and roll from the Y, X and Z of
				// weaponAddRotation, then the weaponAddRelPos offset.
				this.weaponAddMatrix = Matrix.CreateScale(modelAddScale)
				 * Matrix.CreateFromYawPitchRoll(this.weaponAddRotation.Y, this.weaponAddRotation.X, this.weaponAddRotation.Z)
				 * Matrix.CreateTranslation(this.weaponAddRelPos);

				// Matrix is a value type, so the render matrix gets its own copy of the world
				// matrix.
				weaponHudAddObject.worldMatrix = weaponAddMatrix;
				weaponHudAddObject.worldRenderMatrix = weaponHudAddObject.worldMatrix;
			}
			System.Threading.Thread.Sleep(0);
		}
	};
}
