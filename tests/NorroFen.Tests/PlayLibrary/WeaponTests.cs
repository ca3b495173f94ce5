using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;
using LanveLio;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.PlayLibrary
{
    [Collection("PlayLibrary statics")]
    public class WeaponTests
    {
        static SvWeapon NewWeapon()
        {
            // the weapon skins and the sound list are filled by content loading; nothing is drawn or heard here
            typeof(SvWeapon).GetField("weaponModelSkins", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Texture2D[20]);
            FieldInfo sounds = typeof(SvSoundPlayList).GetField("soundList", BindingFlags.NonPublic | BindingFlags.Static);
            sounds.SetValue(null, sounds.GetValue(null) ?? Activator.CreateInstance(sounds.FieldType));
            return new SvWeapon(TestPlayers.Make(PLAYERTYPE.BOT, 4));
        }

        [Fact]
        public void MagazineEmptiesThenReloadRefillsItFromTheSpareAmmo()
        {
            SvWeapon weapon = NewWeapon();
            WeaponData rifle = (WeaponData)RuntimeHelpers.GetUninitializedObject(typeof(WeaponData));
            rifle.modelEnum = WEAPONITEM.WEAPON_RIFLE;
            rifle.weaponType = WEAPONTYPE.PRIMARY;
            rifle.modelBullet = MODELITEM.BULLET;
            rifle.bulletLoadedCount = 3;        // magazine
            rifle.clusterCount = 0;             // no bullet objects (they load their model)
            rifle.shootSound = rifle.reloadSound = "";
            rifle.shootMaxAngle = 0.2f;
            rifle.animMaxKickPos = 0.1f;
            rifle.realoadTime = 1f;
            weapon.weaponData = rifle;
            weapon.weaponNumber = WEAPONITEM.WEAPON_RIFLE;
            int slot = (int)WEAPONITEM.WEAPON_RIFLE - 1;
            weapon.bulletLoadedCount[slot] = 3;
            weapon.bulletSpareCount[slot] = 4;

            // fires up to maxShots over five seconds of frames, and returns the shots fired
            int Play(int maxShots)
            {
                int shots = 0;
                for (int frame = 0; frame < 100; frame++)
                {
                    if (shots < maxShots && weapon.FireWeapon(2, 0.05f))
                        shots++;
                    weapon.Update(0.05f);
                }
                return shots;
            }

            // three shots empty the magazine; the reload then fills it from the spare
            Assert.Equal(3, Play(3));
            Assert.Equal(3, weapon.bulletLoadedCount[slot]);
            Assert.Equal(1, weapon.bulletSpareCount[slot]);

            // three more and the last spare round, then nothing is left
            Assert.Equal(4, Play(10));
            Assert.True(weapon.IsWeaponEmpty(WEAPONITEM.WEAPON_RIFLE));
            Assert.False(weapon.FireWeapon(2, 0.05f));
        }

        // The end of a throw stops drawing the gun on the thrower's body; the loaded weapon that
        // every holder copies keeps its model.
        [Fact]
        public void ThrowHidesTheCarriedGunOfTheThrowerOnly()
        {
            SvWeapon weapon = NewWeapon();
            WeaponData loaded = (WeaponData)RuntimeHelpers.GetUninitializedObject(typeof(WeaponData));
            loaded.weaponAnimObject = (NorroFenObject)RuntimeHelpers.GetUninitializedObject(typeof(NorroFenObject));
            weapon.weaponData = loaded;
            typeof(SvWeapon).GetField("animState", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(weapon, SvWeapon.ANIMSTATE.THROW_SHOOT);
            weapon.Update(0.5f);
            Assert.Null(weapon.weaponData.weaponAnimObject);
            Assert.NotNull(loaded.weaponAnimObject);
        }
    }
}
