/*
 * Holds static map-wide state used by all map code: size, lighting, wind, fallback loader
 * delegates, and three logs of assets that loaded, were missing or failed. Texture and model
 * lookups try the content manager first, fall back to the delegates for names that carry a file
 * extension, and finally load placeholder assets, logging each outcome at most once.
 * InitGameMapBase resets the logs and normalizes the light direction, and it is called when a map
 * is created.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace LanveLio
{
	public class NorroFenMapBase : NorroFenLib
	{
		/// <summary>
		/// The small defaults of 2 hold until a map is created and its terrain sets the real size.
		/// </summary>
		public static int mapWidth = 2;
		public static int mapDepth = 2;
    
		public static Vector3 ambientColor = new Vector3(0.4f , 0.4f , 0.4f);
		public static bool enableLightning = true;
		public static Vector3 lightBaseColor = new Vector3(1 , 1 , 1);
		public static Vector3 lightSkyColor = new Vector3(1 , 1 , 1);
		public static Vector2 lightPosition = new Vector2(0 , 0);
		/// <summary>
		/// Not unit length as written; InitGameMapBase normalizes it in place.
		/// </summary>
		public static Vector3 lightDirection = new Vector3(-1 , -0.1f , 0.3f);

		public static Vector3 windDirection = new Vector3(0.5f , 0 , 0.5f);

		/// <summary>
		/// Called only when a name with an extension fails to load from content; if a delegate is
		/// null, the call throws, the outer catch handles it, and a placeholder is returned.
		/// </summary>
		public static Texure2DResourceLoad_Delegate texture2DRecourceLoad = null;
		public static ModelResourceLoad_Delegate modelRecourceLoad = null;
    
		/// <summary>
		/// Entries are kept unique by AddUniqeStringToList and cleared by InitGameMapBase.
		/// </summary>
		public static List<string> contentUsed = new List<string>();
		public static List<string> contentMissing = new List<string>();
		public static List<string> contentErrors = new List<string>();
    
		public NorroFenMapBase()
		{
		}
		
		public static void InitGameMapBase()
	    {
			lightDirection.Normalize();
        	contentUsed.Clear();
			contentMissing.Clear();
			contentErrors.Clear();
		}
	
    	public static void ExitGameMapBase()
    	{	
    	}
    	
    	/// <summary>
    	/// Puts the device back to opaque blending, default depth and counter-clockwise culling
    	/// after the billboard alpha passes.
    	/// </summary>
    	public static void DrawBillBillboardEnd()
        {
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    	
		/// <summary>
		/// A name with an extension loses both its directories and its extension and gets
		/// contentFolder in front: "grass/blade.png" with folder "Tex/" loads "Tex/blade". If that
		/// fails, the failure and its message are logged as missing and the delegate receives the
		/// original name. A name without an extension is loaded as given, with no folder added. Any
		/// other failure logs an error and loads the missing-texture placeholder, and if the
		/// placeholder itself fails the exception propagates.
		/// </summary>
		public static  Texture2D GetTexture2DFromRecourceName(ContentManager content , string recourceName , string contentFolder)
		{
			try
			{
                    string loadAssetName = recourceName;
                    if (Path.GetExtension(recourceName).Length > 0)
                    {
                        loadAssetName = contentFolder + Path.GetFileNameWithoutExtension(recourceName);

                        try
                        {
                            Texture2D texture_2d = content.Load<Texture2D>(loadAssetName);
                            AddUniqeStringToList(contentUsed, "Texture: " + contentFolder + ", " + recourceName);
                            return texture_2d;
                        }
                        catch (Exception ex)
                        {
                            AddUniqeStringToList(contentMissing, "Texture: " + contentFolder + ", " + recourceName + " " + ex.Message);
                        }
                        return texture2DRecourceLoad(recourceName);
					
                    }
                    else
                    {
                        Texture2D texture_2d = content.Load<Texture2D>(loadAssetName);
                        AddUniqeStringToList(contentUsed, "Texture: " + contentFolder + ", " + recourceName);
                        return texture_2d;
                    }
			}
			catch (Exception)
			{
				AddUniqeStringToList(contentErrors, "Texture: " + contentFolder + ", " + recourceName);
				return content.Load<Texture2D>("Missing/MissingTexture");
			}
		}

		public static Model GetModelFromRecourceName(ContentManager content , string recourceName , string contentFolder , ref Vector3 scale)
		{
			try
			{
				// These two barrel names are redirected to the misc folder before the content
				// folder is added.
				if (recourceName == "barrel/barrel")
                {
                    recourceName = "misc/barrel/barrel";
                } 
                else if (recourceName == "barrel/barrel_nuke")
                {
                    recourceName = "misc/barrel/barrel_nuke";
                }
				// Unlike textures, names without an extension are also prefixed with
				// contentFolder.
				string loadAssetName = contentFolder + recourceName;
				if (Path.GetExtension(recourceName).Length > 0)
				{
					loadAssetName = contentFolder + Path.GetFileNameWithoutExtension(recourceName);
					try
					{
                        Model model = content.Load<Model>(loadAssetName);
						AddUniqeStringToList(contentUsed , "Model: " + contentFolder + ", " + recourceName);
						return model;
					}
					catch (Exception)
					{
						AddUniqeStringToList(contentMissing , "Model: " + contentFolder + ", " + recourceName);
					}
					
					return modelRecourceLoad(recourceName);
				}
				Model model2 = content.Load<Model>(loadAssetName);
				AddUniqeStringToList(contentUsed , "Model: " + contentFolder + ", " + recourceName);
				return model2;
			}
			catch (Exception)
			{
				AddUniqeStringToList(contentErrors , "Model: " + contentFolder + ", " + recourceName);
				
				// Scale is changed only on this failure path, enlarging the placeholder model.
				scale = Vector3.One * 100;
				return content.Load<Model>("Missing/MissingModel");
			}
		}
	
		/// <summary>
		/// Linear scan with ordinal string equality, so each add costs time proportional to the
		/// list length.
		/// </summary>
		public static void AddUniqeStringToList(List<string> stringList , string addString)
		{
			foreach(string s in stringList)
			{
				if (s == addString)
				{
					return;	
				}
			}
			stringList.Add(addString);
		}
	}
}
