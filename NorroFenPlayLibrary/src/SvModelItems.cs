/*
 * Holds a fixed static table describing each model entry and loads the actual Model objects into
 * it through a ContentManager. Each ModelData entry carries a display name, a content path, a
 * scale, an object type, a hardness, a specular power and a map-only flag, and its Model starts as
 * null. LoadContent walks the table once and fills in the Model of each entry it selects. It stops
 * early when the caller's flag is raised, and only a completed pass stores the ContentManager in
 * the static content field. Because the table is static, loaded models are shared by every user of
 * the class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using LanveLio;

namespace NorroFenPlayLibrary
{
	/// <summary>
	/// A plain value type. The table keeps these in an array, so LoadContent can set modelModel on
	/// the array element in place rather than on a copy.
	/// </summary>
	public struct ModelData
	{
	    /// <summary>
	    /// The item this entry describes, given first in each table row.
	    /// </summary>
	    public MODELITEM         modelEnum;
	    /// <summary>
	    /// A human-readable name, such as "Barrel" or "Invisible wall".
	    /// </summary>
	    public string			modelDisplayName;
	    /// <summary>
	    /// A path relative to the "Models/" folder. LoadContent prepends that prefix, so
	    /// "misc/barrel/barrel" loads as "Models/misc/barrel/barrel".
	    /// </summary>
	    public string			modelContentName;
	    /// <summary>
	    /// Null until LoadContent selects and loads this entry. Entries that LoadContent skips keep
	    /// null.
	    /// </summary>
	    public Model			modelModel;
	    /// <summary>
	    /// Most rows use 1. The table also uses 2 on several rows, 1.8 on the character row and 50
	    /// on the invisible cylinder row.
	    /// </summary>
	    public float			modelDefaultScale;
	    /// <summary>
	    /// LoadContent skips every entry of type NO_OBSTACLE. In this table the spawn entry is the
	    /// only one of that type.
	    /// </summary>
	    public GAMEOBJECT_TYPE	modelTypeOfObject;
	    /// <summary>
	    /// Table values range from 0.1 to 1.0, with -1.0 on the invisible and bullet-type rows.
	    /// </summary>
	    public float			modelObjectHardness;
	    /// <summary>
	    /// Byte-sized. Table values run from 0 to 20.
	    /// </summary>
	    public byte				modelSpecularPower;
	    /// <summary>
	    /// Entries set to false are loaded on every LoadContent pass. Entries set to true load only
	    /// when loadMapContent is set.
	    /// </summary>
	    public bool				mapContent;
		
		
	    /// <summary>
	    /// The DisplayName parameter fills modelDisplayName. Every field is assigned here because a
	    /// struct constructor must set all of its fields before returning.
	    /// </summary>
	    public ModelData(MODELITEM modelEnum,string DisplayName,
	                     string modelContentName, float modelDefaultScale, 
	                     GAMEOBJECT_TYPE modelTypeOfObject, float modelObjectHardness,
	                     byte modelSpecularPower, bool mapContent)
	    {
	        this.modelEnum                      = modelEnum;
	        this.modelDisplayName               = DisplayName;
	        this.modelContentName               = modelContentName;
	        this.modelModel                     = null; //Load later
	        this.modelDefaultScale              = modelDefaultScale;
	        this.modelTypeOfObject              = modelTypeOfObject;
	        this.modelObjectHardness            = modelObjectHardness;
	        this.modelSpecularPower             = modelSpecularPower;
	        this.mapContent                     = mapContent; //load only when in map
	    }
	}

	/// <summary>
	/// The modelData array below holds the only model settings, and LoadContent reads its rows in
	/// array order. Its columns follow the ModelData constructor: item, display name, content path,
	/// scale, object type, hardness, specular power and the map-only flag. The header comment
	/// labels that last column "UI?". The structs inside the array are changed at load time, so the
	/// static table also serves as the store of loaded models.
	/// </summary>
	public class SvModelItems
	{

        /* models
         * modelEnum                 modelName                   modelLocation                    decale   typeOfObject         hardness    specular   UI?
        */
        static ModelData[] modelData =
        { 
            
            new ModelData(MODELITEM.SPAWN,          "Player Spawn",      "spawn",                      1f,     GAMEOBJECT_TYPE.NO_OBSTACLE,  1.0f,    16,        false ),
		
            new ModelData(MODELITEM.BUILDING1,      "Building 1",		"buildings/building1/building", 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     10,        true ),
            new ModelData(MODELITEM.BUILDING3,      "Building 3",		"buildings/building3/building3", 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.5f,     10,        true ),
            new ModelData(MODELITEM.BUNGE1,         "Bunge 1",			"buildings/bunge1/bungebuilding1",	   1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.2f,     8,         true ),
            new ModelData(MODELITEM.BUNGE2,         "Bunge 2",			"buildings/bunge2/bungebuilding2",	   1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.2f,     8,         true ),
            new ModelData(MODELITEM.BUNGE3,         "Bunge 3",			"buildings/bunge3/bungebuilding3",	   1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.2f,     8,         true ),
            new ModelData(MODELITEM.STREETLIGHT,	"Street light",      "misc/streetlight/streetlight",   1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     20,        true ),
            new ModelData(MODELITEM.STEELPOLE,      "Steel pole",        "misc/steelpole/pole",            1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     20,        true ),
            new ModelData(MODELITEM.CONTAINER,      "Container",         "misc/container/container",      1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.CONTAINER_GREEN,"Container green",	"misc/container/container_green", 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.CONTAINER_GREY, "Container gray",	"misc/container/container_grey",  1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.CONTAINER_BLUE, "Container blue","misc/container/container_blue", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.CONTAINER_OPEN_ONE, "Container open one","misc/container_open/container_open_oneside", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.CONTAINER_OPEN_TWO, "Container open two","misc/container_open/container_open_2sides", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.CRANE,			"Crane",			"misc/crane/crane",                 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.BARREL,			"Barrel",			"misc/barrel/barrel",               1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.BARREL_NUKE,    "Barrel nuke",	 "misc/barrel/barrel_nuke",  1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.PELLET,			"Pellet",			"misc/pellet/pellet",               1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, .2f,      16,        true ),
            new ModelData(MODELITEM.TRASH,			"Trash",			"misc/trash/trash",                 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, .5f,      16,        true ),
            new ModelData(MODELITEM.PRIPYAT,		"PripyatBuilding",	"buildings/pripyat/PripyatBuilding_Overgrown",  1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     8,         true ),
            new ModelData(MODELITEM.PRIPYATFERRIS,  "FerrisWheel",	"misc/ferriswheel/FerrisWheel",	1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     10,        true ),
            new ModelData(MODELITEM.BROKENCAR,		"BrokenCar",		"car/Car",                      1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.PRIPYATSIGN,	"PripyatSign",	"misc/nukesign/sign",			1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, .2f,      16,        true ),
            new ModelData(MODELITEM.BRICKWALL,		"Brickwall",		"misc/wall/brickwall",          1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     10,        true ),
            new ModelData(MODELITEM.BRICK,			"Brick",			"misc/wall/brick/brick",          1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     10,        true ),
            new ModelData(MODELITEM.CHERNOBYL,		"Chernobyl",		"buildings/chernobyl/chernobyl", 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     16,        true ),
            new ModelData(MODELITEM.PRIPYATDOOR,	"PripyatDoor",  "buildings/pripyat/door/door",	1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE, .4f,      16,        true ),
            new ModelData(MODELITEM.DRAWER,			"Drawer",			"misc/drawer/drawer",	1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, .2f,      16,        true ),
            new ModelData(MODELITEM.TABLE,			"Table",			"misc/table/table",		1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, .2f,      16,        true ),
            new ModelData(MODELITEM.DEADTREE,		"Deadtree",		"deadtree/deadtree", 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, .2f,      5,        true ),
            new ModelData(MODELITEM.CARTONG,		"Cartong",			"misc/cartong/cartong",              1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     8,        true ),


            new ModelData(MODELITEM.BUNGEBUILDING4, "BungeHouse4",	"buildings/bunge4/bungebuilding4", 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, .2f,     8,        true ),
            new ModelData(MODELITEM.BUNGEBUILDING5, "BungeHouse5",	"buildings/bunge5/bungebuilding5", 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, .2f,     8,        true ),
            new ModelData(MODELITEM.BUNGEPOLE, "BungePole",	"misc/bungePole/bungepole", 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, .2f,     8,        true ),
            new ModelData(MODELITEM.BUNGEFENCE, "BungeFence",	"misc/bungeFence/bungefence", 1f,     GAMEOBJECT_TYPE.LOW_OBSTACLE, .2f,     10,        true ),
            new ModelData(MODELITEM.LONGBRICKWALL, "LongBrickwall",	"misc/wall/long/longwall", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 1.0f,     10,        true ),
            new ModelData(MODELITEM.BUNGE6, "BungeBigHouse",	"buildings/bunge6/bunge6", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.2f,     8,        true ),
            new ModelData(MODELITEM.HAYPILE, "Hay Pile",	"misc/haypile/hey", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.1f,     2,        true ),
            new ModelData(MODELITEM.SANDBUILDING1, "SandHouse1",	"buildings/sand1/sandhouse", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.2f,     8,        true ),
            new ModelData(MODELITEM.PALMTREE, "Palm",	"palm/palm", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.1f,     2,      true ),

            new ModelData(MODELITEM.HANGAR, "Hangar",	"buildings/HANGAR/hangar", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.1f,     10,      true ),
            new ModelData(MODELITEM.HANGARCLOSED, "Closed Hangar",	"buildings/HANGAR/CLOSED/hangar_closed", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.1f,     10,      true ),
            new ModelData(MODELITEM.FIGHTERJET, "Fighter Jet",	"vehicle/fighterjet/fighterjet", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.1f,     16,      true ),
            new ModelData(MODELITEM.STONE, "Stone",	"stones/stone1", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.1f,     2,      true ),
            new ModelData(MODELITEM.TRUCKBACK, "Truck back",	"vehicle/truck/truck", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.1f,     10,      true ),
            new ModelData(MODELITEM.SECRETBOX, "Secret Woodbox",	"misc/woodbox/woodbox", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.1f,     8,      true ),
            new ModelData(MODELITEM.BOX, "Woodbox",	"misc/box/box", 1f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.1f,     8,      true ),
			new ModelData(MODELITEM.AMMOBOX, "Ammobox",	"ammobox/ammobox", 2f, GAMEOBJECT_TYPE.LOW_OBSTACLE, 0.8f,     10,      true ),

            new ModelData(MODELITEM.DRONE,      "Drone",      "drone/drone",      2f,     GAMEOBJECT_TYPE.LOW_OBSTACLE,    	0.8f,   5,         false ),
            new ModelData(MODELITEM.BLACKBIRD,  "Blackbird",  "animals/blackbird/bird",          2f,   GAMEOBJECT_TYPE.LOW_OBSTACLE,      0.8f,   1,         false ),
            new ModelData(MODELITEM.DRONEPLANE,  "Droneplane",  "drone/drone2",   2f,     GAMEOBJECT_TYPE.LOW_OBSTACLE,      0.8f,   10,        false ),
            new ModelData(MODELITEM.JETPLANE,	"Jetplane",	"jet/jet",		1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,		1.0f,	16,			false ),
            new ModelData(MODELITEM.PLANEBOMB,	"Planebomb", "drone/bomb",	1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,			1.0f,	16,			  false ),

			new ModelData(MODELITEM.BRIDGE, "Bridge",	"tempel/bridge", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.BUNKER, "Bunker",	"tempel/bunker", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.GATE, "Gate",	"tempel/gate", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.GATE_CELING, "Gate Celing",	"tempel/gate_ceiling", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.PILLAR_1600, "Pillar 1600",	"tempel/pillar_1600", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.PILLAR_400, "Pillar 400",	"tempel/pillar_400", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.PILLAR_400_BROKEN, "Pillar 400 Broken",	"tempel/pillar_400_broken", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.PYRAMID_BASE, "Pyramid base",	"tempel/pyramid_base", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.PYRAMID_ENTRENCE, "Pyramid Entrence",	"tempel/pyramid_entrence", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.PYRAMID_INTERIOR, "Pyramid Interior",	"tempel/pyramid_interior", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.PYRAMID_ROOF, "Pyramid Roof",	"tempel/pyramid_roof", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.PYRAMID_STAIRS, "Pyramid Stairs",	"tempel/pyramid_stairs", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.STONE_COVER, "Stone Cover",	"tempel/stone_cover", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.STONE_LOOKOUT, "Stone Lookout",	"tempel/stone_lookout", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.STONE_ROOF, "Stone Roof",	"tempel/stone_roof", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.STONE_PLATFORM, "Stone Platform",	"tempel/stone_platform", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.STONE_RAMP, "Stone Ramp",	"tempel/stone_ramp", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.STONE_SPIKE, "Stone Spike",	"tempel/stone_spike", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.TREE_PYRAMID, "Tree Pyramid",	"tempel/tree_01", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.LEEF_PYRAMID, "Leef Pyramid",	"tempel/tree_leafs", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.WALL_PYRAMID, "Wall Pyramid",	"tempel/wall", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.BARREL_PYRAMID, "Barrel Pyramid",	"tempel/barrel", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.WOODBOX_PYRAMID, "Woodbox Pyramid",	"tempel/woodbox", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	true ),
			new ModelData(MODELITEM.ASTECGOLD_PYRAMID, "Astec Gold Coin",	"enemies/astecgold", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	false ),
			new ModelData(MODELITEM.ENERYJAR, "EnergyJar",	"enemies/energyjar", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	false ),
			new ModelData(MODELITEM.SPACESHIP_BIG, "Spaceship big",	"enemies/spaceship", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	false ),
			new ModelData(MODELITEM.SPACESHIP_ALIEN, "Spaceship alien",	"enemies/spaceshipalien", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	false ),
			new ModelData(MODELITEM.MEDKIT, "Medical Kit",	"enemies/medkit", 1f,		GAMEOBJECT_TYPE.LOW_OBSTACLE,	1.0f,	16,	false ),

            new ModelData(MODELITEM.INVISIBLEWALL, "Invisible wall", "misc/invisiblewall/invisiblewall", 1f,		GAMEOBJECT_TYPE.INVIS_OBSTACLE,	-1.0f,	0,	true ),
            new ModelData(MODELITEM.INVISIBLECYLINDER, "Invisible cylinder",	"misc/invisiblecylinder/invisiblecylinder", 50.0f,		GAMEOBJECT_TYPE.INVIS_OBSTACLE,	-1.0f,	0,	false ),

            new ModelData(MODELITEM.CARACTER1,	"Character2",    "character2/character", 1.8f,		GAMEOBJECT_TYPE.CHARACTER,		0.1f,	  16,	false ),
    
            new ModelData(MODELITEM.BULLET, "Bullet",	"items/bullet/bullet", 1f,		GAMEOBJECT_TYPE.BULLET,	-1.0f,	10,	false ),
            new ModelData(MODELITEM.THROWAXE, "Throwaxe",	"weapons/axe/throwaxe", 1f,		GAMEOBJECT_TYPE.BULLET,	-1.0f,	10,	false ),
            new ModelData(MODELITEM.GRENADE, "Grenade",	"weapons/grenade/grenade", 1f,		GAMEOBJECT_TYPE.BULLET,	-1.0f,	10,	false ),
            new ModelData(MODELITEM.KNIFE, "Knife",	"weapons/knife/knife", 1f,		GAMEOBJECT_TYPE.BULLET,	-1.0f,	10,	false ),
            new ModelData(MODELITEM.LASERBEAM, "Laser Beam",	"items/laser/laser", 1f,		GAMEOBJECT_TYPE.BULLET,	-1.0f,	10, false )
			
        };

		/// <summary>
		/// Static, so one value serves the whole process. It stays null until LoadContent finishes
		/// a full pass and is left unchanged when that pass is cut short.
		/// </summary>
		public static ContentManager content            = null; //to make sure in cache


        /// <summary>
        /// Loads on the calling thread. exitLoadContentThread is taken by ref, so each check reads
        /// the caller's own variable, and setting it to true elsewhere stops the loop. A second
        /// call invokes the loader again for every selected entry and overwrites modelModel.
        /// </summary>
        public static void LoadContent(ContentManager content, bool loadMapContent, 
										ref bool exitLoadContentThread)
        {


            // Walks every row in table order. An early return leaves the later rows with a null
            // Model.
            for (int i = 0; i < modelData.Length; i++)
            {
                // NO_OBSTACLE rows are skipped entirely, including the exit check below. A stop
                // request is therefore only seen after a row of another type.
                if (modelData[i].modelTypeOfObject != GAMEOBJECT_TYPE.NO_OBSTACLE)
                {
                    //for each load model data
                    if (loadMapContent || modelData[i].mapContent == false)
                    {
                        // Example: the barrel row is flagged true, so it loads only when
                        // loadMapContent is true. The drone row is flagged false, so it loads
                        // either way. The loader receives the full path with the "Models/" prefix.
                        modelData[i].modelModel = NorroFenLib.LoadModelThreadSafe(content, "Models/" + modelData[i].modelContentName);
                    }
                    // This is checked after each non-spawn row whether or not that row was loaded,
                    // so a load can also stop between map-only rows that were skipped.
                    if (exitLoadContentThread == true)
                    {
                        // Returns before the content field is set, so a stopped load leaves
                        // SvModelItems.content as it was.
                        return;
                    }
                }
            }

            // The class-name prefix is needed because the parameter of the same name hides the
            // static field. Without it, this line would assign the parameter to itself.
            SvModelItems.content = content; //set content for future loads
        }
	}
}
