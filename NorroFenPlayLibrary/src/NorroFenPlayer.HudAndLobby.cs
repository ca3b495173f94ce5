/*
 * Draws the local player's on-screen HUD each frame and keeps the lobby player lists in step with
 * the network session. DrawLocalPlayerHud works in several SpriteBatch passes: scope or crosshair
 * with point sampling, then the main overlay of fading messages, counters, hit feed and damage
 * tint, then a compass drawn through its own transform matrix, and last the open in-game menu. The
 * static lobby methods share playerList and playerLobbyList and lock them before use.
 * AddFirstPlayerToLobbyList resets all lists, AddPlayerToLobbyList adds or updates one entry, and
 * UpdatePlayerSessionJoined matches lobby entries to the session's local gamers by gamertag and
 * adopts their network ids.
 */
using System;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LanveLio;
using Microsoft.Xna.Framework.Net;

namespace NorroFenPlayLibrary
{
    public partial class NorroFenPlayer : NorroFenObject
    {
        public void DrawLocalPlayerHud(SpriteBatch spriteBatch, float gameTimeCounter, GameTime gameTime)
        {
            // The HUD is drawn only when thirdPersonPosition is exactly zero; any other value
            // skips the whole method, menus included.
            if (thirdPersonPosition != 0.0f)
                return;

            // A separate batch with PointClamp sampling is used for the scope and crosshair
            // textures; it is ended before the main overlay starts its own default batch.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null);

            if (playerState != PLAYERSTATE.RUN)
            {
                if (playerWeapon.ScopeZoomAble() && zoomWeaponActive)
                {
                    // The explosion shake is scaled by 20 and its negative Y is clipped to zero,
                    // so shake moves the scope origin vertically in one direction only. For
                    // example a shake of (0.1, -0.05) becomes (2, 0).
                    Vector2 shooatshake = expolisonShakeDest;

                    shooatshake *= 20.0f;
                    if (shooatshake.Y < 0.0f)
                        shooatshake.Y = 0.0f;

                    // Each scopeEquiped value from 1 to 3 picks its own scope texture, and all
                    // share the same origin, kick and shake offsets; any other value draws no
                    // scope.
                    switch (playerWeapon.weaponData.scopeEquiped)
                    {
                        case 1:
                            spriteBatch.Draw(sniperScope, viewPortCenter, null, crossHairHudColor, 0, sniperScopeCenter + playerWeapon.ScopeKickAdjust() +
                                shooatshake, viewPortScale * 2.0f, SpriteEffects.None, 0);
                            break;

                        case 2:
                            spriteBatch.Draw(sniperScopeAdvanced, viewPortCenter, null, crossHairHudColor, 0, sniperScopeCenter + playerWeapon.ScopeKickAdjust() +
                                shooatshake, viewPortScale * 2.0f, SpriteEffects.None, 0);
                            break;

                        case 3:
                            spriteBatch.Draw(sniperScopeL96, viewPortCenter, null, crossHairHudColor, 0, sniperScopeCenter + playerWeapon.ScopeKickAdjust() +
                                shooatshake, viewPortScale * 2.0f, SpriteEffects.None, 0);
                            break;
                    }                                    
                }
                else if (playerWeapon.ShowCrossHair())
                {

                    // showWidth is the gap between the crosshair center and each bar. showHeight
                    // is the negated vertical kick and moves all four bars by the same amount.
                    int showWidth = playerWeapon.ScopeWidth();
                    int showHeight = (int)-playerWeapon.ScopeKickAdjust().Y;

                    // A width of zero or less hides the crosshair.
                    if (showWidth > 0)
                    {
                        Vector2 crosshairpos = viewPortCenter + expolisonShakeDest * 20;
                        // The four bars sit around the shaken center: below, above, right and
                        // left. With showWidth 10 and showHeight 0 the lower bar starts at +10,
                        // the upper bar ends at -10 (its top at -10 minus its height), and the
                        // horizontal bars do the same on X. The -2 offsets shift each bar across
                        // its own axis.
                        spriteBatch.Draw(weaponCrossHairV, crosshairpos + new Vector2(-2, showWidth + showHeight) * viewPortScale, null, crossHairHudColor, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);
                        spriteBatch.Draw(weaponCrossHairV, crosshairpos + new Vector2(-2, -showWidth - weaponCrossHairV.Height + showHeight) * viewPortScale, null, crossHairHudColor, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);
                        spriteBatch.Draw(weaponCrossHairH, crosshairpos + new Vector2(showWidth, -2 + showHeight) * viewPortScale, null, crossHairHudColor, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);
                        spriteBatch.Draw(weaponCrossHairH, crosshairpos + new Vector2(-showWidth - weaponCrossHairH.Width, -2 + showHeight) * viewPortScale, null, crossHairHudColor, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);
                    }
                }
            }

            spriteBatch.End();

            spriteBatch.Begin();

            float colorfade;

            if (hitmarkShow > 0.0f)
            {
                // The hit marker fades in and then out. Below 500 alpha rises at 0.01 per unit, so
                // 50 gives 0.5 and 100 or more gives 1. From 500 it falls at 0.002 per unit, so
                // 750 gives 0.5 and 1000 gives 0.
                if (hitmarkShow < 500.0f)
                    colorfade = MathHelper.Clamp(hitmarkShow * 0.01f, 0.0f, 1.0f);
                else
                    colorfade = 1.0f - MathHelper.Clamp((hitmarkShow - 500.0f) * 0.002f, 0.0f, 1.0f);

                spriteBatch.Draw(hitMark, viewPortCenter, null, Color.White * colorfade, 0.0f, new Vector2((float)(hitMark.Width / 2), (float)(hitMark.Height / 2)), viewPortScale, SpriteEffects.None, 0);
            }

            if (rankShow > 0.0f && rankTexture != null)
            {
                // The rank popup starts at 0.6 scale and grows with rankShow until the clamp holds
                // it at 1.0, which happens from about 667 on.
                Vector2 rscale = Vector2.One * MathHelper.Clamp(0.6f * (1.0f + rankShow * 0.001f), 0.0f, 1.0f);
                rscale *= viewPortScale;

                Vector2 center = hudFont.MeasureString(rankText) / 2;

                // The rank caption sits 10 units below the rank texture, measured from the
                // texture's draw position, which is its center because of the origin used below.
                rankTextPos = rankTexturePos + new Vector2(0, (float)rankTexture.Height + 10) * rscale;

                // The caption is drawn centered, so its left edge is X minus half its scaled
                // width. If that edge falls under 10 it is pushed right to exactly 10. For example
                // X 50 and half width 60 give an edge of -10, so X becomes 50 + (60 - 50) + 10 =
                // 70.
                if (rankTextPos.X - center.X * rscale.X < 10)
                    rankTextPos.X += (center.X * rscale.X - rankTextPos.X) + 10;

                float textfade;

                // Before 3000 the texture and text fade in together, reaching full alpha at 500.
                // After 3000 the texture fades out over 1000 units and the text over 500, so the
                // text disappears first.
                if (rankShow < 3000.0f)
                {
                    colorfade = MathHelper.Clamp(rankShow * 0.002f, 0.0f, 1.0f);
                    textfade = colorfade;
                }
                else
                {
                    colorfade = 1.0f - MathHelper.Clamp((rankShow - 3000.0f) * 0.001f, 0.0f, 1.0f);
                    textfade = 1.0f - MathHelper.Clamp((rankShow - 3000.0f) * 0.002f, 0.0f, 1.0f);
                }

                // Flushes everything queued so far before the rank graphics, then starts a new
                // batch with the same default state.
                spriteBatch.End();
                spriteBatch.Begin();
                spriteBatch.Draw(rankTexture, rankTexturePos, null, Color.White * colorfade, 0.0f, new Vector2((float)(rankTexture.Width / 2), (float)(rankTexture.Height / 2)), rscale, SpriteEffects.None, 0);
                spriteBatch.DrawString(hudFont, rankText, rankTextPos, Color.White * textfade, 0.0f, center, rscale, SpriteEffects.None, 0);

                // The medal uses the rank popup's alpha at half its scale and is drawn only when
                // both rankShowMedal and the medal texture are set.
                if (rankShowMedal != 0 && rankMedalTexture != null)
                {
                    spriteBatch.Draw(rankMedalTexture, rankMedalTexturePos, null, Color.White * colorfade, 0.0f,
                                    new Vector2((float)(rankMedalTexture.Width / 2), (float)(rankMedalTexture.Height / 2)), rscale * 0.5f, SpriteEffects.None, 0);
                }

                if (rankUnlockText != "" && rankUnlockText != null)
                {
                    center = hudFont.MeasureString(rankUnlockText) / 2;

                    // The unlock line is placed 30 units below the rank caption and gets the same
                    // left-edge clamp.
                    rankTextPos = rankTexturePos + new Vector2(0, (float)rankTexture.Height + 10 + 30) * rscale;

                    if (rankTextPos.X - center.X * rscale.X < 10)
                        rankTextPos.X += (center.X * rscale.X - rankTextPos.X) + 10;

                    spriteBatch.DrawString(hudFont, rankUnlockText, rankTextPos, Color.White * textfade, 0.0f, center, rscale, SpriteEffects.None, 0);
                }
            }

            if (hitScoreShow > 0.0f)
            {
                // The score popup scale is 1 plus how far hitScoreShow is below hitScoreShowTime,
                // limited to 2. With a show time of 1.5 and hitScoreShow 1.0 the scale is 1.5.
                Vector2 bcscale = Vector2.One * MathHelper.Clamp(1.0f * (1.0f + hitScoreShowTime - hitScoreShow), 0.0f, 2.0f);
                bcscale *= viewPortScale;

                Vector2 center = hudFont.MeasureString(hitScoreText) / 2;

                // For the first 0.2 units below the show time the text fades in at 5 per unit.
                // After that it stays fully opaque until hitScoreShow drops under 0.2, then dims,
                // but never below 0.3 alpha because of the 0.7 clamp. For example hitScoreShow
                // 0.05 gives 1 - 0.7 = 0.3.
                if (hitScoreShow > hitScoreShowTime - 0.2f)
                    colorfade = MathHelper.Clamp((hitScoreShowTime - hitScoreShow) * 5.0f, 0.0f, 1.0f);
                else
                    colorfade = 1.0f - MathHelper.Clamp((0.2f - hitScoreShow) * 5.0f, 0.0f, 0.7f);

                spriteBatch.DrawString(hudFont, hitScoreText, hitScoreHudPos, (hitScoreNoReal ? playerHudHitScoreNoRealColor : playerHudHitScoreColor) * colorfade,
                    0.0f, center, bcscale, SpriteEffects.None, 0);
            }

            // A pending pickup prompt takes the place of the ammo message. Only MEDKIT and GRENADE
            // have prompt text, so other items show nothing here. The strings go to
            // NorroFenMenu.DrawControlText together with the controller font.
            if ((int)ItemToPick != 0)
            {
                switch (ItemToPick)
                {
                    case MODELITEM.MEDKIT:
                        NorroFenMenu.DrawControlText(spriteBatch, addAmmoHudPos, "Pick medical kit ¤22&", Color.LightGoldenrodYellow, hudFont, NorroFenMenu.controllerFont, viewPortScale, true);
                        break;
                    case MODELITEM.GRENADE:
                        NorroFenMenu.DrawControlText(spriteBatch, addAmmoHudPos, "Pick grenade ¤30*", Color.LightGoldenrodYellow, hudFont, NorroFenMenu.controllerFont, viewPortScale, true);
                        break;
                }
            }
            else if (addAmmoShow > 0.0f)
            {
                // The ammo message scale is 2 × (2 - addAmmoShow), limited to 0 to 1.5. For
                // example 1.5 gives 1.0, and any value at or below 1.25 gives 1.5. Its fade
                // follows the same rule as the score popup.
                Vector2 aascale = Vector2.One * MathHelper.Clamp(2.0f * (2.0f - addAmmoShow), 0.0f, 1.5f);
                aascale *= viewPortScale;

                Vector2 center = hudFont.MeasureString(addAmmoText) / 2;

                if (addAmmoShow > addAmmoShowTime - 0.2f)
                    colorfade = MathHelper.Clamp((addAmmoShowTime - addAmmoShow) * 5.0f, 0.0f, 1.0f);
                else
                    colorfade = 1.0f - MathHelper.Clamp((0.2f - addAmmoShow) * 5.0f, 0.0f, 0.7f);

                spriteBatch.DrawString(hudFont, addAmmoText, addAmmoHudPos, Color.LightGray * colorfade,
                    0.0f, center, aascale * viewPortScale, SpriteEffects.None, 0);
            }

            // Whole seconds are split into minutes and zero-padded seconds, so 125.7 becomes
            // "2:05".
            string timeResult = string.Format("{0}:{1:D2}", (int)gameTimeCounter / 60, (int)gameTimeCounter % 60);
            spriteBatch.DrawString(hudFont, timeResult, leftBottomHudPos + new Vector2(185, 50) * viewPortScale, Color.LightGray, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);

            spriteBatch.Draw(leftBottomHud, leftBottomHudPos, null, Color.White, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);

            // Mission games show HP, an enemy counter and the mission item counter. Other game
            // types show kills/deaths/score for this player and for a rival.
            if (settingTypeOfGame == GAMETYPE.MISSION)
            {
                float hpratio = (float)playerHP / (float)playerMaxHP;

                spriteBatch.DrawString(hudFont, "HP", leftBottomHudPos + new Vector2(200, 88) * viewPortScale, playerHudColor, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);
                // The bar width is 120 units times the HP ratio. The source rectangle samples a
                // single pixel column of loadingColor at the same ratio, so the bar's color
                // follows the texture across HP levels. With a 256-wide texture and half HP that
                // is column 127.
                spriteBatch.Draw(loadingColor, new Rectangle(
                    (int)(leftBottomHudPos.X + 240 * viewPortScale.X),
                    (int)(leftBottomHudPos.Y + 93 * viewPortScale.Y),
                    (int)((120.0f * hpratio) * viewPortScale.X),
                    (int)((22) * viewPortScale.Y)),
                    new Rectangle((int)(hpratio * (loadingColor.Width - 1)), 0, 1, 1), Color.Gray, 0, Vector2.Zero, SpriteEffects.None, 0);
                spriteBatch.Draw(itemEnemyHud, leftBottomHudPos + new Vector2(180, 129) * viewPortScale, null, Color.White, 0, Vector2.Zero, 0.25f * viewPortScale, SpriteEffects.None, 0);
                spriteBatch.DrawString(hudFont, missionLevel.displayStringEnemyCount, leftBottomHudPos + new Vector2(200, 129) * viewPortScale, victimHudColor, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);

                // Each mission item type has its own icon. The Aztec gold icon sits 10 units
                // further left, and types not listed draw no icon, though the count text is still
                // drawn.
                switch (missionLevel.itemType)
                {
                    case MODELITEM.PLANEBOMB:
                        spriteBatch.Draw(itemPlaneBombHud, leftBottomHudPos + new Vector2(280, 129) * viewPortScale, null, Color.White, 0, Vector2.Zero, 0.25f * viewPortScale, SpriteEffects.None, 0);
                        break;
                    case MODELITEM.ENERYJAR:
                        spriteBatch.Draw(itemEnergyJarHud, leftBottomHudPos + new Vector2(280, 129) * viewPortScale, null, Color.White, 0, Vector2.Zero, 0.25f * viewPortScale, SpriteEffects.None, 0);
                        break;
                    case MODELITEM.ASTECGOLD_PYRAMID:
                        spriteBatch.Draw(itemAztecGoldHud, leftBottomHudPos + new Vector2(270, 129) * viewPortScale, null, Color.White, 0, Vector2.Zero, 0.25f * viewPortScale, SpriteEffects.None, 0);
                        break;
                }

                spriteBatch.DrawString(hudFont, missionLevel.displayStringItemCount, leftBottomHudPos + new Vector2(305, 129) * viewPortScale, victimHudColor, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);
            }
            else
            {
                string res = playerKills + "/" + playerDeaths + "/" + playerScore;
                spriteBatch.DrawString(hudFont, res, leftBottomHudPos + new Vector2(200, 88) * viewPortScale, playerHudColor, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);

                // The second line shows the top scorer when that is someone else. Otherwise it
                // shows the second scorer, and with neither it shows "-".
                if (topScorePlayer != null && topScorePlayer != this)
                    res = topScorePlayer.playerKills + "/" + topScorePlayer.playerDeaths + "/" + topScorePlayer.playerScore;
                else if(secondScorePlayer != null)
                    res = secondScorePlayer.playerKills + "/" + secondScorePlayer.playerDeaths + "/" + secondScorePlayer.playerScore;
                else
                    res = "-";

                spriteBatch.DrawString(hudFont, res, leftBottomHudPos + new Vector2(200, 129) * viewPortScale, victimHudColor, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);
            }

            spriteBatch.Draw(rightBottomHud, rightBottomHudPos, null, Color.White, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);

            spriteBatch.DrawString(hudFont, playerWeapon.showHudSelectedWeapon, rightBottomHudPos + new Vector2(55, 35) * viewPortScale, Color.LightGray, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(hudFont, playerWeapon.showHudAmmoLeft, rightBottomHudPos + new Vector2(55, 76) * viewPortScale, Color.LightGray, 0, Vector2.Zero, viewPortScale, SpriteEffects.None, 0);

            int drawGrenadeCountX;

            // Slot 7 of bulletLoadedCount is drawn as throwing-axe icons and slot 8 as grenade
            // icons. A count of -1 is shown as one icon.
            int throwAxecount = playerWeapon.bulletLoadedCount[7];

            if (throwAxecount == -1)
                throwAxecount = 1;

            // The icons are laid out left to right from X 160. Each axe adds 20, a gap of 20
            // separates the two groups, and each grenade adds 18. Two axes and three grenades land
            // at 180 and 200, then at 238, 256 and 274.
            drawGrenadeCountX = 160;

            for (int lt = 0; lt < throwAxecount; lt++)
            {
                drawGrenadeCountX += 20;
                spriteBatch.Draw(throwAxeHud, rightBottomHudPos + new Vector2(drawGrenadeCountX, 76) * viewPortScale, null, Color.White, 0,
                    Vector2.Zero, 0.25f * viewPortScale, SpriteEffects.None, 0);
            }

            int grenadecount = playerWeapon.bulletLoadedCount[8];

            if (grenadecount == -1)
                grenadecount = 1;

            drawGrenadeCountX += 20;

            for (int lt = 0; lt < grenadecount; lt++)
            {
                drawGrenadeCountX += 18;
                spriteBatch.Draw(grenadeHud, rightBottomHudPos + new Vector2(drawGrenadeCountX, 74) * viewPortScale, null, Color.White, 0,
                    Vector2.Zero, 0.25f * viewPortScale, SpriteEffects.None, 0);
            }

            // The hit feed is enumerated under a lock on the list itself, so other code that locks
            // hitFeed cannot change it while it is drawn.
            lock (hitFeed)
            {
                int hitfeedcnt = 0;
                float scaleAll = 1.0f;
                float scaleText = 0.4f;
                float scaleHit = 0.25f;
                Color colorDrawV;
                Color colorDrawW;
                Vector2 adjustHit;

                foreach (NorroFenHitInfo hf in hitFeed)
                {
                    // Feed types 1 and 2 are drawn in the join/leave color with a small icon
                    // offset. All other types use the player color for the first name, and the
                    // victim or no-real-score color for the second name.
                    if (hf.typeOfFeed == 1 ||
                        hf.typeOfFeed == 2)
                    {
                        colorDrawV = joinLeftHudColor * hf.alpha;
                        colorDrawW = joinLeftHudColor * hf.alpha;
                        adjustHit = new Vector2(-2, -5);
                    }
                    else
                    {
                        colorDrawV = playerHudColor * hf.alpha;
                        if (hf.noRealScore)
                            colorDrawW = playerHudHitScoreNoRealColor * hf.alpha;
                        else
                            colorDrawW = victimHudColor * hf.alpha;

                        adjustHit = new Vector2(0, -30);
                    }

                    // Rows stack upward from leftBottomHudPos at 28 units per entry. Row 0 is 5
                    // units above the HUD and row 2 is 61 above.
                    Vector2 hitscorepos = leftBottomHudPos + new Vector2(30 * viewPortScale.X, -((5 + hitfeedcnt * 28) * viewPortScale.Y) * scaleAll);
                    spriteBatch.DrawString(hudFont, hf.feedPlayer, hitscorepos, colorDrawV, 0, Vector2.Zero, viewPortScale * scaleAll, SpriteEffects.None, 0);
                    hitscorepos += new Vector2(hudFont.MeasureString(hf.feedPlayer).X, 0) * viewPortScale * scaleAll;

                    if (hf.feedWeaponTexture != null)
                    {
                        // contrshow is the scaled weapon icon width. The victim name is moved
                        // right by it, and the headshot mark is centered over the icon using half
                        // of it.
                        Vector2 contrshow = new Vector2(hf.feedWeaponTexture.Width, 0) * viewPortScale * scaleText;

                        spriteBatch.Draw(hf.feedWeaponTexture, hitscorepos + adjustHit * viewPortScale, null, Color.White * hf.alpha, 0, Vector2.Zero, viewPortScale * scaleText, SpriteEffects.None, 0);

                        if (hf.headShot)
                        {
                            spriteBatch.Draw(hitFeedHeadShoot, hitscorepos + new Vector2(-hitFeedHeadShoot.Width / 2.0f, hitFeedHeadShoot.Height / 2 - 34) * viewPortScale * scaleHit +
                                contrshow * 0.5f, null, Color.White * hf.alpha, 0, Vector2.Zero, viewPortScale * scaleHit, SpriteEffects.None, 0);
                        }

                        hitscorepos += contrshow;
                    }

                    spriteBatch.DrawString(hudFont, hf.feedVictim, hitscorepos, colorDrawW, 0, Vector2.Zero, viewPortScale * scaleAll, SpriteEffects.None, 0);

                    hitfeedcnt++;
                }
            }

            if (damagedShow > 0.0f)
            {
                // The red damage overlay alpha is damagedShow / 5000, so it is at full strength
                // from 5000 down and halves by 2500.
                float showcolor = MathHelper.Clamp(damagedShow / 5000, 0.0f, 1.0f);
                spriteBatch.Draw(damagedHud, viewPortRect, null, Color.White * showcolor);
            }

            if (showSelectTeamPlayerCameraView)
            {
                // The prompt uses the ammo message's height but is centered across the viewport.
                // The chosen player's name is drawn 40 units below it, centered through a
                // half-size origin, at 1.5 scale.
                Vector2 showSelectTeamPlayerCameraViewPos = addAmmoHudPos;
                showSelectTeamPlayerCameraViewPos.X = viewPortCenter.X;

                NorroFenMenu.DrawControlText(spriteBatch, showSelectTeamPlayerCameraViewPos, "Select team player camera view ¤30*", Color.LightGoldenrodYellow, hudFont, NorroFenMenu.controllerFont, viewPortScale, true);

                showSelectTeamPlayerCameraViewPos.Y += 40.0f * viewPortScale.Y;

                // If no team player view is selected, the local player's own name is shown.
                if (drawingData.teamPlayerCameraView != null)
                    spriteBatch.DrawString(hudFont, drawingData.teamPlayerCameraView.playerName, showSelectTeamPlayerCameraViewPos, Color.LightGoldenrodYellow, 0, hudFont.MeasureString(drawingData.teamPlayerCameraView.playerName) * 0.5f, 1.5f * viewPortScale, SpriteEffects.None, 0);
                else
                    spriteBatch.DrawString(hudFont, playerName, showSelectTeamPlayerCameraViewPos, Color.LightGoldenrodYellow, 0, hudFont.MeasureString(playerName) * 0.5f, 1.5f * viewPortScale, SpriteEffects.None, 0);
            }

            if (gameOverShowDelay > 0.0f)
            {
                Vector2 size = hudFont.MeasureString(gameOverText);
                // The game-over text grows as the delay falls: a delay of 3 gives scale 1.0 and a
                // delay of 1 gives 2.0. Subtracting half the scaled size keeps it centered on the
                // viewport.
                float scaling = 2.5f - gameOverShowDelay * 0.5f;
                spriteBatch.DrawString(hudFont, gameOverText, viewPortCenter + size * -0.5f * viewPortScale * scaling, Color.Gold, 0, Vector2.Zero, viewPortScale * scaling, SpriteEffects.None, 0);
            }

            spriteBatch.End();

            // The compass matrix moves compassHudCenter to the origin so it becomes the pivot. It
            // then rotates by compassAngle plus half a turn, scales to 0.75 of the viewport scale,
            // and places the pivot at compassHudPos. Drawing at Vector2.Zero relies on this matrix
            // for all placement.
            textureMatrix = Matrix.CreateTranslation(-new Vector3(compassHudCenter, 0)) *
                            Matrix.CreateRotationZ(compassAngle + ((float)(Math.PI))) *
                            Matrix.CreateScale(0.75f * viewPortScale.X, 0.75f * viewPortScale.Y, 0.0f) *
                Matrix.CreateTranslation(new Vector3(compassHudPos, 0));

            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, textureMatrix);
            spriteBatch.Draw(compassHud, Vector2.Zero, null, Color.White);
            spriteBatch.End();

            // Menus are drawn after every HUD pass so they appear on top. Other menu states draw
            // nothing.
            switch (inGameMenu)
            {
                case PLAYERMENU.START:
                    playerGameMenu.Draw(spriteBatch, playerRank, gameTime);
                    break;
                case PLAYERMENU.SCORE:
                    playerScoreMenu.Draw(spriteBatch, gameTime);
                    break;
            }
        }

        public static NorroFenPlayer GetPlayerFromListByPlayerId(short playerId)
        {
            // Negative ids return null without taking the lock. Otherwise this is a linear search
            // of playerList that returns the first player with a matching id.
            if (playerId >= 0)
            {
                lock (playerList)
                {
                    foreach (NorroFenPlayer player in playerList)
                    {
                        if (player.playerId == playerId)
                            return player;
                    }
                }
            }

            return null;
        }

        public static void AddFirstPlayerToLobbyList(ContentManager content)
        {
            // The active, local and bot lists are emptied under the playerList lock before the
            // lobby list is rebuilt under its own lock.
            lock (playerList)
            {
                playerList.Clear();
                playerLocalList.Clear();
                playerBotList.Clear();
            }

            lock (playerLobbyList)
            {
                playerLobbyList.Clear();

                // The first lobby player is the signed-in local player, and its id and input index
                // both come from the current player index.
                NorroFenPlayer newPlayer = new NorroFenPlayer(content, null, PLAYERTYPE.LOCAL, true, (short)(int)SvPlayerStatus.GetCurrentPlayerIndex(), PARENT_ID_NULL,
                    SvPlayerStatus.GetSignedInGamerTag(), (int)SvPlayerStatus.GetCurrentPlayerIndex());

                playerLobbyList.Add(newPlayer);
                // The profile is looked up by the new player's name and type, so it needs the name
                // set by the constructor.
                newPlayer.SetProfileData(SvPlayerProfiles.GetProfileForLocalPlayer(newPlayer.playerName.ToString(), newPlayer.playerType));
                newPlayer.updateLobbyFirst = true;
            }
        }

        public static void AddPlayerToLobbyList(ContentManager content, short playerId, short parentId, string playerName, int playerIndex)
        {
            lock (playerLobbyList)
            {
                // The duplicate check goes through GetPlayerFromListByPlayerId, which searches
                // playerList while this method already holds playerLobbyList. The locks are
                // therefore taken in the order lobby list, then player list.
                NorroFenPlayer alreadyBeenThere = GetPlayerFromListByPlayerId(playerId);

                if (alreadyBeenThere == null)
                {
                    NorroFenPlayer newPlayer = new NorroFenPlayer(content, null, PLAYERTYPE.LOCAL, false, playerId, parentId, playerName, playerIndex);
                    playerLobbyList.Add(newPlayer);
                    newPlayer.SetProfileData(SvPlayerProfiles.GetProfileForLocalPlayer(newPlayer.playerName.ToString(), newPlayer.playerType));
                    newPlayer.updateLobbyFirst = true;
                }
                else
                {
                    // A player already present is updated in place: parent, name and index are
                    // replaced, and no new lobby entry is added.
                    alreadyBeenThere.parentId = parentId;
                    alreadyBeenThere.playerName = new StringBuilder(playerName);
                    alreadyBeenThere.playerIndex = playerIndex;

                    // An index of -1 keeps the player's existing input object.
                    if (playerIndex != -1)
                        alreadyBeenThere.playerInput = new NorroFenInput((PlayerIndex)playerIndex);
                }
            }

        }

        public static void UpdatePlayerSessionJoined()
        {
            if (SvNetworkSession.networkSession == null)
                return;

            // isReady is true only while the first lobby entry is processed, because it is cleared
            // at the end of each outer pass whether or not a gamer matched.
            bool isReady = true;

            lock (playerLobbyList)
            {
                foreach (NorroFenPlayer player in playerLobbyList)
                {
                    foreach (NetworkGamer gamer in SvNetworkSession.networkSession.LocalGamers)
                    {
                        // Lobby entries are matched to the session's local gamers by comparing the
                        // name text with the gamertag, and only LOCAL players take part.
                        if (player.playerType == PLAYERTYPE.LOCAL && ((object)player.playerName).ToString() == gamer.Gamertag)
                        {       // check same name Local
                            // Parent identities are updated while player.playerId still holds the
                            // old id. The id is replaced by the gamer's network id only after
                            // that.
                            UpdatePlayerParentIdetities(player.playerId, gamer.Id);
                            player.networkGamer = gamer;
                            player.playerId = gamer.Id;

                            // In the lobby, both the player and the network gamer are marked
                            // ready. During play, outside quick match, the first lobby entry is
                            // set not ready and later entries ready.
                            if (SvNetworkSession.networkSession.SessionState == NetworkSessionState.Lobby)
                            {
                                player.IsReady = true;
                                gamer.IsReady = true;
                            }
                            else if (SvNetworkSession.networkSession.SessionState == NetworkSessionState.Playing && !SvNetworkSession.joinQuickMatch)
                            {
                                player.IsReady = !isReady;
                            }

                            // Stops at the first gamer with a matching tag, so each lobby entry is
                            // bound to at most one gamer.
                            break;
                        }
                    }

                    isReady = false;
                }
            }
        }
    }
}
