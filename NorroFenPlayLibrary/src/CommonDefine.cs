using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using LanveLio;

namespace NorroFenPlayLibrary
{
	// Medallions, wich player has received after killing enemy
	public enum RANK_MEDALS
	{
		/// <summary>
		/// Each value is a single bit, so medals can be combined with OR. For example, BUNGE |
		/// DONARIUM is 0x05. The type has no [Flags] attribute, so ToString on a combination prints
		/// the number.
		/// </summary>
		BUNGE = 0x01,
		AREA51 = 0x02,
		DONARIUM = 0x04,

		BRONZE = BUNGE,
		SILVER = AREA51,
		GOLD = DONARIUM
	};

	/// <summary>
	/// Up to LAST, the IDs are implicit and follow declaration order, as the ID comments show.
	/// Inserting or reordering an entry shifts every later ID and leaves those comments wrong.
	/// </summary>
	public enum MODELITEM
	{
		NONE,                   // ID = 0
        SPAWN,                  // ID = 1
		INVISIBLEWALL,          // ID = 2
		INVISIBLECYLINDER,		// ID = 3
		
		BUILDING1,				// ID = 4
        BUILDING3,				// ID = 5

        BUNGE1,					// ID = 6
		BUNGE2,					// ID = 7
		BUNGE3,					// ID = 8

        STREETLIGHT,			// ID = 9
        STEELPOLE,				// ID = 10

        CONTAINER,				// ID = 11
        CONTAINER_GREEN,		// ID = 12
        CONTAINER_GREY,			// ID = 13
        CONTAINER_BLUE,			// ID = 14
        CONTAINER_OPEN_ONE,		// ID = 15
        CONTAINER_OPEN_TWO,		// ID = 16

        CRANE,					// ID = 17

        BARREL,					// ID = 18
        BARREL_NUKE,            // ID = 19

        PELLET,					// ID = 20
        TRASH,					// ID = 21

        CARACTER1,				// ID = 22

        PRIPYAT,				// ID = 23
        PRIPYATFERRIS,			// ID = 24

        BROKENCAR,				// ID = 25
        PRIPYATSIGN,			// ID = 26

        BRICKWALL,				// ID = 27
        BRICK,					// ID = 28
        CHERNOBYL,				// ID = 29
        PRIPYATDOOR,			// ID = 30
        DRAWER,					// ID = 31
        TABLE,					// ID = 32
        DEADTREE,				// ID = 33
        CARTONG,				// ID = 34
        BUNGEBUILDING4,			// ID = 35
        BUNGEBUILDING5,			// ID = 36
        BUNGEPOLE,				// ID = 37
        BUNGEFENCE,				// ID = 38

        LONGBRICKWALL,			// ID = 39
        BUNGE6,					// ID = 40
        HAYPILE,                // ID = 41
        SANDBUILDING1,			// ID = 42
        PALMTREE,				// ID = 43
        HANGAR,					// ID = 44
        HANGARCLOSED,			// ID = 45
        FIGHTERJET,				// ID = 46
        STONE,					// ID = 47
        TRUCKBACK,				// ID = 48
        SECRETBOX,				// ID = 49
        BOX,					// ID = 50
        AMMOBOX,				// ID = 51
        DRONE,					// ID = 52
        BLACKBIRD,              // ID = 53
        DRONEPLANE,             // ID = 54
        JETPLANE,               // ID = 55
        PLANEBOMB,              // ID = 56

        BRIDGE,					// ID = 57

        BUNKER,                 // ID = 58
        GATE,                   // ID = 59
        GATE_CELING,            // ID = 60
        PILLAR_1600,            // ID = 61
        PILLAR_400,             // ID = 62
        PILLAR_400_BROKEN,      // ID = 63
        PYRAMID_BASE,           // ID = 64
        PYRAMID_ENTRENCE,       // ID = 65
        PYRAMID_INTERIOR,       // ID = 66
        PYRAMID_ROOF,           // ID = 67
        PYRAMID_STAIRS,         // ID = 68
        STONE_COVER,            // ID = 69
        STONE_LOOKOUT,          // ID = 70
        STONE_ROOF,             // ID = 71
        STONE_PLATFORM,         // ID = 72
        STONE_RAMP,             // ID = 73
        STONE_SPIKE,            // ID = 74
        TREE_PYRAMID,           // ID = 75
        LEEF_PYRAMID,           // ID = 76

        WALL_PYRAMID,           // ID = 77
        BARREL_PYRAMID,         // ID = 78
        WOODBOX_PYRAMID,        // ID = 79
        ASTECGOLD_PYRAMID,      // ID = 80
        ENERYJAR,               // ID = 81
        SPACESHIP_BIG,          // ID = 82
        SPACESHIP_ALIEN,        // ID = 83

        MEDKIT,                 // ID = 84

        /// <summary>
        /// LAST is pinned to 85, one past MEDKIT. It must be moved by hand when a level object is
        /// added.
        /// </summary>
        LAST = 85,

        /// <summary>
        /// Projectile kinds start at 1103, apart from the level objects, and count up from there.
        /// </summary>
        BULLET = 1103,			// 1103
        THROWAXE,				// 1104
        GRENADE,				// 1105
        KNIFE,					// 1106
        LASERBEAM,              // 1107
        BULLETPANETRAT = 1108,
        BULLETMACHINEGUN = 1109,

        // EFFECTS
        BACKGROUND_EXPLOSION1 = 2000,	// spawned from explosion particles
        BACKGROUND_EXPLOSION2,			// brown houses
        BACKGROUND_EXPLOSION3,			// brown trees

        PICKITEM,

        NULL = NONE,
        GEMITEM_MED_KIT = MEDKIT,
        // mission pick-up items of the Bunge, Area 51 and Donarium missions
        WEAPON_AK74 = PLANEBOMB,
        WEAPON_FNC = ENERYJAR,
        WEAPON_FNC_ACOGT = ASTECGOLD_PYRAMID
	}

	public enum WEAPONTYPE
	{
		PRIMARY,
		SECONDARY,
		EXTRA
	}

	/// <summary>
	/// WEAPON_LAST follows WEAPON_L96, so it is 12.
	/// </summary>
	public enum WEAPONITEM
	{
		WEAPON_NONE = 0,
		WEAPON_PISTOL = 1,
		WEAPON_SHOTGUN = 2,
		WEAPON_SNIPER = 3,
		WEAPON_RIFLE = 4,
		WEAPON_HECATE = 5,
		WEAPON_BMCR = 6,
		WEAPON_REVOLVER = 7,
		WEAPON_HAND_THROWAXE = 8,
		WEAPON_HAND_GRENADE = 9,
		WEAPON_HAND_KNIFE = 10,
        WEAPON_L96 = 11,
		WEAPON_LAST,

		Machinegun = WEAPON_RIFLE
	}
}
