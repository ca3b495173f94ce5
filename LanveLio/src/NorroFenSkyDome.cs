/*
 * Renders the sky either as a textured dome, with a slowly rotating cloud map and a star map, or
 * as a five-face sky box that follows the camera. It also runs a day clock that drives the sun
 * direction, sky colors and cloud and star intensities. The stream constructor reads content names
 * and lighting from a binary map record and can replace them with a fixed night preset. It then
 * loads box or dome content and derives the sky light once. Each frame, UpdateSkyDome advances the
 * clock and cloud spin, UpdateSkyLight recomputes the derived values, and DrawOpaque feeds them to
 * the effect with depth testing off.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace LanveLio
{
 public class NorroFenSkyDome : NorroFenMapBase
 {
  bool skyBoxActive;
  bool skyBoxNight;
  String modelContentName;
  Model skyModel;
  Matrix[] skyModelTransforms;
  Texture2D cloudTexure;
  Texture2D starsTexure;
  Texture2D[] skyBoxTextures;
  Effect effect;
  float skyDomeScale;
  float skyDomeBottom;
  Matrix worldStaticMatrix;
  Matrix worldMatrix;
  Matrix worldViewMatrix;
  Matrix worldViewProjectionMatrix;
  DepthStencilState dssSkyBox;

  Vector3 skyBoxHeight = Vector3.Up*2;
  /// <summary>
  /// X is yaw in degrees, Y is pitch in degrees, Z is the hour of day (0–24), which UpdateSkyLight
  /// turns into roll as Z/24*360 degrees.
  /// </summary>
  Vector3 skyLightAngles;
  Vector4 skyTopColor = new Vector4( 0.3f , 0.3f , 0.8f , 1 );
  Vector4 skyBottomColor = new Vector4( 1 , 1 , 1 , 1 );
  float cloudIntensity = 1;
  float cloudRotation;
  /// <summary>
  /// Star clock in hours: it advances with the day clock but not with the night skip, and it
  /// resyncs to Z whenever the sun is high.
  /// </summary>
  float starsTime;
  Vector3 starsDirection;
  float starsIntensity;

  public float daySpeedAccelerator = 10;
  public float nightIgnoreHours = 8;
  public float cloudRotationSpeed = 1;
  public NorroFenSkyFlare skyFlare;

  /// <summary>
  /// Loads no content, so skyModel stays null and DrawOpaque returns at once until a Load method is
  /// called. Assigning through the property also runs UpdateSkyLight.
  /// </summary>
  public NorroFenSkyDome ()
  {
   skyBoxActive = false;

   SkyLightAngles = new Vector3( 0 , 45 , 10 );
  }

  /// <summary>
  /// Empty content names fall back to the SkyDome defaults. Bit 1 of the flags selects sky box
  /// mode; bit 2 runs the day clock at speed 10, otherwise the clock is frozen at 0.
  /// </summary>
  public NorroFenSkyDome ( BinaryReader binaryReader , bool nightSky )
  {
   modelContentName = binaryReader.ReadString();
   String cloudContentName = binaryReader.ReadString();
   String effectContentName = binaryReader.ReadString();
   if ( modelContentName == "" ) modelContentName = "SkyDome/SkyDomeModel";
   if ( cloudContentName == "" ) cloudContentName = "SkyDome/SkyDomeCloudMap";
   if ( effectContentName == "" ) effectContentName = "SkyDome/SkyDomeEffects";

   skyDomeScale = binaryReader.ReadSingle();
   NorroFenLib.VectorFromStream( binaryReader , ref skyLightAngles , 1 );
   NorroFenLib.VectorFromStream( binaryReader , ref skyTopColor );
   NorroFenLib.VectorFromStream( binaryReader , ref skyBottomColor );

   int skyBoxFlags = binaryReader.ReadInt32();
   NorroFenLib.VectorFromStream( binaryReader , ref ambientColor );
   enableLightning = ( binaryReader.ReadInt32() & 1 ) != 0;
   NorroFenLib.VectorFromStream( binaryReader , ref lightBaseColor );
   NorroFenLib.VectorFromStream( binaryReader , ref lightPosition );
   NorroFenLib.VectorFromStream( binaryReader , ref lightDirection );

   skyBoxActive = ( skyBoxFlags & 1 ) != 0;
   daySpeedAccelerator = ( skyBoxFlags & 2 ) != 0 ? 10 : 0;

   skyBoxNight = nightSky;
   // The night preset forces box mode and a frozen clock. The cloud name becomes the cube base
   // name, so faces load as "SkyDome/FullMoon_top" and so on.
   if ( skyBoxNight )
   {
    skyLightAngles = new Vector3( 0 , 90 , 0 );
    skyTopColor = new Vector4( 0.07499995f , 0.07499995f , 0.1999999f , 1 );
    skyBottomColor = new Vector4( 0.4285713f , 0.2499998f , 0.2499998f , 1 );
    ambientColor = new Vector3( 76 / 255f , 112 / 255f , 181 / 255f );
    enableLightning = true;
    lightBaseColor = new Vector3( 61 / 255f , 75 / 255f , 182 / 255f );
    lightPosition = new Vector2( 366.2903f , 422.4565f );
    lightDirection = new Vector3( 0 , 5.960465e-08f , 1 );
    skyBoxActive = true;
    daySpeedAccelerator = 0;
    cloudContentName = "SkyDome/FullMoon";
   }

   if ( skyBoxActive )
   {
    LoadSkyBoxContent( modelContentName , cloudContentName , effectContentName , skyDomeScale );
   }
   else
   {
    LoadSkyDomeContent( modelContentName , cloudContentName , effectContentName , skyDomeScale );
   }   
   // Recomputes lightDirection, sky colors and intensities from skyLightAngles, replacing the
   // color and direction values read or preset above.
   UpdateSkyLight();
  }
    
  public void LoadSkyDomeContent( String modelContentName , String cloudContentName , String effectContentName , float skyDomeScale )
  {
   skyBoxActive = false;
   this.modelContentName = modelContentName;
   lock ( NorroFenLib.lockGDILoadContent )
   {
    skyModel = NorroFenLib.content.Load<Model>( modelContentName );
    cloudTexure = GetTexture2DFromRecourceName( NorroFenLib.mapContent , cloudContentName , "SkyDome/" );
    starsTexure = GetTexture2DFromRecourceName( NorroFenLib.mapContent , @"SkyDomeStarsMap" , "SkyDome/" );
    effect = NorroFenLib.content.Load<Effect>( effectContentName );
   }    
   this.skyDomeScale = skyDomeScale;
   // The dome is lowered by a tenth of its scale; for example, scale 1000 gives a bottom at -100.
   skyDomeBottom = -skyDomeScale * 0.1f;
   cloudTexure.Name = cloudContentName;
   effect.Name = effectContentName;
   // Only the first part of the first mesh gets the effect, matching DrawOpaque, which draws only
   // Meshes[0].
   skyModel.Meshes[0].MeshParts[0].Effect = effect;
   skyModelTransforms = new Matrix[skyModel.Bones.Count];
   skyModel.CopyAbsoluteBoneTransformsTo( skyModelTransforms );
   // Scale is applied before translation, so the offset is not scaled. The Y rotation for clouds
   // is applied on top per frame.
   worldStaticMatrix = Matrix.CreateScale( this.skyDomeScale ) * Matrix.CreateTranslation( 0 , skyDomeBottom , 0 );
   worldMatrix = worldStaticMatrix * Matrix.CreateRotationY( cloudRotation );

   //load common conten
   LoadCommonContent();
  }
    
  public void LoadSkyBoxContent( String modelContentName , String skyCubeContent , String effectContentName , float skyDomeScale )
  {
   skyBoxActive = true;
   this.modelContentName = modelContentName;
   lock ( NorroFenLib.lockGDILoadContent )
   {
    skyModel = NorroFenLib.content.Load<Model>( "SkyDome/SkyBoxModel" );
    // In box mode this 1x1 texture only carries the cube name through its Name, set in
    // LoadSkyCubeContent.
    cloudTexure = new Texture2D( NorroFenLib.device , 1 , 1 );
    LoadSkyCubeContent( skyCubeContent );
    effect = NorroFenLib.content.Load<Effect>( effectContentName );
   }    
   this.skyDomeScale = skyDomeScale;
   skyDomeBottom = -skyDomeScale * 0.1f;
   effect.Name = effectContentName;
   foreach ( ModelMesh mesh in skyModel.Meshes )
    foreach ( ModelMeshPart meshPart in mesh.MeshParts )
     meshPart.Effect = effect.Clone();
   skyModelTransforms = new Matrix[skyModel.Bones.Count];
   skyModel.CopyAbsoluteBoneTransformsTo( skyModelTransforms );
   worldStaticMatrix = Matrix.CreateScale( this.skyDomeScale ) * Matrix.CreateTranslation( 0 , skyDomeBottom , 0 );
   worldMatrix = worldStaticMatrix * Matrix.CreateRotationY( cloudRotation );

   //load common content
   LoadCommonContent();
  }
    
  void LoadSkyCubeContent( String skyCubeContent )
  {
   cloudTexure.Name = skyCubeContent;
   String skyCubeContentExtenion = System.IO.Path.GetExtension( skyCubeContent );
   // Everything from the last underscore on is cut, extension included, and the extension is
   // re-added per face. For example, "Sky_top.png" becomes "Sky", then "Sky_right.png". An
   // underscore at index 0, or none, leaves the name whole.
   int umderscoreIndex = skyCubeContent.LastIndexOf( '_' );
   if ( umderscoreIndex > 0 ) skyCubeContent = skyCubeContent.Substring( 0 , umderscoreIndex );

   lock ( NorroFenLib.lockGDILoadContent )
   {
    // The array is sized by mesh count, but five slots are filled by index, so the model needs at
    // least five meshes. The face order must match mesh order, because DrawOpaque pairs them by
    // position.
    skyBoxTextures = new Texture2D[skyModel.Meshes.Count];
    skyBoxTextures[ 0 ] = GetTexture2DFromRecourceName( NorroFenLib.mapContent , skyCubeContent + "_top" + skyCubeContentExtenion , "SkyDome/" );
    skyBoxTextures[ 1 ] = GetTexture2DFromRecourceName( NorroFenLib.mapContent , skyCubeContent + "_right" + skyCubeContentExtenion , "SkyDome/");
    skyBoxTextures[ 2 ] = GetTexture2DFromRecourceName( NorroFenLib.mapContent , skyCubeContent + "_left" + skyCubeContentExtenion , "SkyDome/" );
    skyBoxTextures[ 3 ] = GetTexture2DFromRecourceName( NorroFenLib.mapContent , skyCubeContent + "_front" + skyCubeContentExtenion , "SkyDome/" );
    skyBoxTextures[ 4 ] = GetTexture2DFromRecourceName( NorroFenLib.mapContent , skyCubeContent + "_back" + skyCubeContentExtenion , "SkyDome/" );
   }    
   skyBoxTextures[ 0 ].Name = "top"; skyBoxTextures[ 1 ].Name = "right";
   skyBoxTextures[ 2 ].Name = "left"; skyBoxTextures[ 3 ].Name = "front"; skyBoxTextures[ 4 ].Name = "back";
  }

  void LoadCommonContent()
  {
   //создаем служебные объекты
   dssSkyBox = new DepthStencilState();
   // With the depth buffer off, the sky neither tests nor writes depth. DrawOpaque restores the
   // default state afterwards.
   dssSkyBox.DepthBufferEnable = false;

   //load flare objects
   skyFlare = new NorroFenSkyFlare();
   skyFlare.LoadOcclusionContent();
  }

  public Vector3 SkyLightAngles
  {
   get { return skyLightAngles; }
   set { skyLightAngles = value; UpdateSkyLight(); }
  }

  public void UpdateSkyDome( float elapsedTimeSeconds )
  {
   if ( daySpeedAccelerator > 0 )
   {
    // Converts real seconds to game hours. At speed 10, one second adds 10/3600 hours, so a game
    // hour lasts 360 real seconds.
    float lightHoursMove = daySpeedAccelerator * elapsedTimeSeconds / 3600;
    skyLightAngles.Z += lightHoursMove;
    starsTime += lightHoursMove;
    // Skips the night. With 8 ignored hours the threshold is 20, and Z becomes 2Z−12, so 20.01
    // jumps to 28.02, then wraps to 4.02 below. starsTime is not shifted by this skip.
    if ( nightIgnoreHours > 0 && skyLightAngles.Z > 24 - nightIgnoreHours / 2 )
    {
     skyLightAngles.Z += nightIgnoreHours - ( 24 - nightIgnoreHours / 2 - skyLightAngles.Z );
    }
    if ( skyLightAngles.Z > 24 ) skyLightAngles.Z -= 24;
    UpdateSkyLight();
   }
   if ( !skyBoxActive && cloudRotationSpeed > 0 )
   {
    // One full turn every 1000/cloudRotationSpeed seconds; at speed 1 that is 1000 s. WrapAngle
    // keeps the angle in −π..π.
    cloudRotation += MathHelper.TwoPi * elapsedTimeSeconds / (1000 / cloudRotationSpeed );
    cloudRotation = MathHelper.WrapAngle( cloudRotation );
    worldMatrix = worldStaticMatrix * Matrix.CreateRotationY( cloudRotation );
   }
  }

  void UpdateSkyLight()
  {
   lightDirection = Vector3.Transform( Vector3.Up , Matrix.CreateFromYawPitchRoll( MathHelper.ToRadians( skyLightAngles.X ) , MathHelper.ToRadians( skyLightAngles.Y ) , MathHelper.ToRadians( skyLightAngles.Z / 24 * 360 ) ) );
   lightDirection.Normalize();

   // sunHor is the negated Y of the rotated up vector, so the sign convention depends on these
   // rotations.
   float sunHor = -lightDirection.Y;
   float cloudIntensitySky = 1;
   // The ramp runs from 0 at −0.15 to 1 at 0.2. It tints the horizon red as the sun sets, for
   // example 0.5 at sunHor 0.025.
   if ( sunHor < -0.15f ) cloudIntensitySky = 0;
   else if ( sunHor < 0.2f ) cloudIntensitySky = 1 - ( 0.2f - sunHor ) / 0.35000002f;
   else cloudIntensitySky = 1;

   if ( sunHor < -0.1f )
   {
    lightSkyColor = Vector3.Zero;
    skyTopColor = new Vector4( 0 , 0 , 0 , 1 );
    skyBottomColor = new Vector4( 1 * cloudIntensitySky , 0 , 0 , 1 );
    cloudIntensity = 0.15f;
   }
   else if ( sunHor < 0.3f )
   {
    // Linear from 0 at −0.1 to 1 at 0.3; for example, sunHor 0.1 gives 0.5. Cloud brightness is
    // floored at 0.15.
    float intensity = 1 - ( 0.3f - sunHor ) / 0.4f;
    lightSkyColor = lightBaseColor * intensity;
    skyTopColor = new Vector4( 0.3f * intensity , 0.3f * intensity , 0.8f * intensity , 1 );
    skyBottomColor = new Vector4( 1 * cloudIntensitySky , 1 * intensity , 1 * intensity , 1 );
    cloudIntensity = intensity;
    if ( cloudIntensity < 0.15f ) cloudIntensity = 0.15f;
   }
   else
   {
    lightSkyColor = lightBaseColor;
    skyTopColor = new Vector4( lightSkyColor.X * 0.3f , lightSkyColor.Y * 0.3f , lightSkyColor.Z * 0.8f , 1 );
    skyBottomColor = new Vector4( 1 , 1 , 1 , 1 );
    cloudIntensity = 1;
    // While the sun is high, the star clock is pinned to the day hour, so stars start each night
    // in step with the sun.
    starsTime = skyLightAngles.Z;
   }

   //stars intensity
   if ( sunHor < -0.15f ) starsIntensity = 1;
   else if ( sunHor < -0.05f ) starsIntensity = ( -0.05f - sunHor ) / 0.10000001f;
   else starsIntensity = 0;
   // starsDirection is only recomputed while stars are visible and otherwise keeps its last value.
   if ( starsIntensity > 0f ) 
   {
    starsDirection = Vector3.Transform( Vector3.Up , Matrix.CreateFromYawPitchRoll( MathHelper.ToRadians( skyLightAngles.X ) , MathHelper.ToRadians( skyLightAngles.Y ) , MathHelper.ToRadians( starsTime / 24 * 360 ) ) );
    starsDirection.Normalize();
   }
  }

  public void DrawOpaque( ref Matrix currentViewMatrix , ref Matrix currentProjection , ref Vector3 cameraPosition )
  {
   if ( skyModel == null ) return;
   NorroFenLib.device.DepthStencilState = dssSkyBox;

   if ( skyBoxActive )
   {
    // The box is centred two units above the camera, so it follows the camera's position but not
    // its rotation. Scale and worldMatrix play no part in this path.
    Vector3 skyBoxPosition = cameraPosition + skyBoxHeight;
    int skyTexturesCount = 0;
    foreach ( ModelMesh mesh in skyModel.Meshes )
    {
     foreach ( Effect currentEffect in mesh.Effects )
     {
      Matrix worldMatrix = skyModelTransforms[mesh.ParentBone.Index] * Matrix.CreateTranslation( skyBoxPosition );
      currentEffect.CurrentTechnique = currentEffect.Techniques["SkyBox"];
      currentEffect.Parameters["xWorld"].SetValue( worldMatrix );
      currentEffect.Parameters["xView"].SetValue( currentViewMatrix );
      currentEffect.Parameters["xProjection"].SetValue( currentProjection );
      currentEffect.Parameters["xTextureBox"].SetValue( skyBoxTextures[skyTexturesCount] );
     }
     // The counter moves once per mesh, not per effect, so every part of mesh i uses face texture
     // i.
     skyTexturesCount++;
     mesh.Draw();
    }
   }
   else
   {
    //create matrixes
    worldViewMatrix = worldMatrix * currentViewMatrix;
    worldViewProjectionMatrix = worldViewMatrix * currentProjection;
    effect.Parameters["xWorldViewProjection"].SetValue( worldViewProjectionMatrix );
    effect.Parameters["xTextureCloud"].SetValue( cloudTexure );
    effect.Parameters["xTextureStars"].SetValue( starsTexure );
    effect.Parameters["xTopColor"].SetValue( skyTopColor );
    effect.Parameters["xBottomColor"].SetValue( skyBottomColor );
    effect.Parameters["xCloudIntensity"].SetValue( cloudIntensity );
    effect.Parameters["xStarsIntensity"].SetValue( starsIntensity );
    // The star map shift uses the X and Y of the star direction, negated.
    Vector2 starsMoveFactor = new Vector2( -starsDirection.X , -starsDirection.Y );
    effect.Parameters["xStarsMoveFactor"].SetValue( starsMoveFactor );
    //draw
    skyModel.Meshes[0].Draw();
   }

   //zero states
   NorroFenLib.device.DepthStencilState = DepthStencilState.Default;
  }
 }
}
