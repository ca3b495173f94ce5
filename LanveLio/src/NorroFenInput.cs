/*
 * Turns per-frame GamePad and Keyboard snapshots into game actions. ReadInputStatus moves the
 * current states into the old fields and reads new ones, and each query compares the two snapshots
 * to tell a fresh press from a held one. GameExit, GameStart, the Menu properties, MarkReady and
 * btPauseGame accept either device. Movement, view and btPressedButtonA to Y use the pad when it
 * is connected and fall back to the keyboard otherwise. Vibration is tracked per motor with a
 * remaining time and an optional linear fade: SetVibration starts it, and UpdateVibration must be
 * called each frame with elapsed seconds to count it down and resend speeds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    /// <summary>
    /// One instance serves one player: the PlayerIndex constructor fixes the index, otherwise the
    /// index is fetched again on each ReadInputStatus.
    /// </summary>
    public class NorroFenInput
    {
        //Query the game pad
        GamePadState padState;
        /// <summary>
        /// Previous frame's pad snapshot; every new-press test compares it with padState, so both
        /// must be changed only through ReadInputStatus.
        /// </summary>
        GamePadState padStateOld;
        //Query the keyBoard
        KeyboardState keyState;
        KeyboardState keyStateOld;

        /// <summary>
        /// True when the constructor fixed playerIndex; false makes ReadInputStatus call
        /// SvPlayerStatus.GetCurrentPlayerIndex before every read.
        /// </summary>
        bool useStaticPlayerIndex;
        PlayerIndex playerIndex;

        // Related to vibrations for the pad
        float vibrateLowFreqMotorSpeed;
        /// <summary>
        /// Seconds of low-motor vibration left; UpdateVibration processes the low motor only while
        /// this is above zero.
        /// </summary>
        float vibrateSecTimeLow;
        /// <summary>
        /// Fade rate in speed units per second, set as start speed divided by duration, so a fading
        /// motor reaches zero as its time runs out.
        /// </summary>
        float vibrateMilliSecDecreaseLow;
        bool vibrateDecreaseLow;
        float vibrateHighFreqMotorSpeed;
        float vibrateSecTimeHigh;
        float vibrateMilliSecDecreaseHigh;
        bool vibrateDecreaseHigh;
        /// <summary>
        /// Countdown of the 0.1 s resend interval; while it runs UpdateVibration sends nothing.
        /// </summary>
        float vibrateUpdateTimer;
        /// <summary>
        /// Speeds last sent by UpdateVibration; a difference from the current speeds triggers a new
        /// GamePad.SetVibration call.
        /// </summary>
        float vibrateLowFreqMotorSet;
        float vibrateHighFreqMotorSet;

        public NorroFenInput()
        {
            useStaticPlayerIndex = false;
            // Initial read so queries made before the first frame's ReadInputStatus see real
            // states; the old snapshots are still default structs at this point.
            ReadInputStatus();
        }

        public NorroFenInput(PlayerIndex playerIndex)
        {
            // Store the playerindex and mark if static or dinamic
            this.playerIndex = playerIndex;
            useStaticPlayerIndex = true;
            ReadInputStatus();
        }

        /// <summary>
        /// Call once per frame before any query. A second call in the same frame makes the old and
        /// current snapshots equal, so every new-press test returns false for that frame.
        /// </summary>
        public void ReadInputStatus()
        {
            if (!useStaticPlayerIndex)
            {
                playerIndex = SvPlayerStatus.GetCurrentPlayerIndex();
            }

            padStateOld = padState;
            // The circular dead zone filters the stick as a whole, so the stick values used below
            // are already filtered.
            padState = GamePad.GetState(playerIndex, GamePadDeadZone.Circular);
            keyStateOld = keyState;
            keyState = Keyboard.GetState();
        }
        //////////////////
        // Game section
        /////////////////

        public bool GameExit
        {
            get
            {
                // Both devices are checked regardless of connection, since IsNewPadButtonPress
                // returns false for a disconnected pad.
                if (IsNewPadButtonPress(Buttons.Back))
                    return true;
                if (IsNewKeyPress(Keys.Escape))
                    return true;
                return false;
            }
        }

        public bool GameStart
        {
            get
            {
                if (IsNewPadButtonPress(Buttons.Start))
                    return true;
                if (IsNewKeyPress(Keys.Space))
                    return true;
                return false;
            }
        }
        
        ////////////////
        // Menu section
        ////////////////

        public bool MenuUp
        {
            get
            {
                if (padState.DPad.Up == ButtonState.Pressed && padStateOld.DPad.Up == ButtonState.Released)
                    return true;
                // Hysteresis: the stick must rise above 0.85 from a previous value at or below
                // 0.75, so holding it at 0.9 fires once. For example, 0.7 then 0.9 fires, but 0.8
                // then 0.9 does not.
                if (padState.ThumbSticks.Left.Y > 0.85f && padStateOld.ThumbSticks.Left.Y <= 0.75f)
                    return true;
                if (IsNewKeyPress(Keys.Up))
                    return true;
                return false;
            }
        }

        public bool MenuDown
        {
            get
            {
                if (padState.DPad.Down == ButtonState.Pressed && padStateOld.DPad.Down == ButtonState.Released)
                    return true;
                // Mirror of MenuUp with negative thresholds: the current value must be below -0.85
                // and the previous one at or above -0.75.
                if (padState.ThumbSticks.Left.Y < -0.85f && padStateOld.ThumbSticks.Left.Y >= -0.75f)
                    return true;
                if (IsNewKeyPress(Keys.Down))
                    return true;
                return false;
            }
        }

        public bool MenuRight
        {
            get
            {
                // A D-pad Right pressed together with Up or Down is ignored here, which leaves a
                // diagonal press to MenuUp or MenuDown.
                if (padState.DPad.Right == ButtonState.Pressed &&
                    padState.DPad.Up != ButtonState.Pressed &&
                    padState.DPad.Down != ButtonState.Pressed &&
                    padStateOld.DPad.Right == ButtonState.Released)
                    return true;
                // Same 0.85/0.75 hysteresis as MenuUp, applied to the X axis.
                if (padState.ThumbSticks.Left.X > 0.85f && padStateOld.ThumbSticks.Left.X <= 0.75f)
                    return true;
                if (IsNewKeyPress(Keys.Right))
                    return true;
                return false;
            }
        }

        public bool MenuLeft
        {
            get
            {
                if (padState.DPad.Left == ButtonState.Pressed &&
                    padState.DPad.Up != ButtonState.Pressed &&
                    padState.DPad.Down != ButtonState.Pressed &&
                    padStateOld.DPad.Left == ButtonState.Released)
                    return true;
                if (padState.ThumbSticks.Left.X < -0.85f && padStateOld.ThumbSticks.Left.X >= -0.75f)
                    return true;
                if (IsNewKeyPress(Keys.Left))
                    return true;
                return false;
            }
        }

        public bool MenuSelect
        {
            get
            {
                // Start and Space also satisfy GameStart, so one press can make both properties
                // true in the same frame.
                if (IsNewPadButtonPress(Buttons.A))
                    return true;
                if (IsNewPadButtonPress(Buttons.Start))
                    return true;
                if (IsNewKeyPress(Keys.Space))
                    return true;
                if (IsNewKeyPress(Keys.Enter))
                    return true;
                return false;
            }
        }

        public bool MenuExit
        {
            get
            {
                if (IsNewPadButtonPress(Buttons.B))
                    return true;
                if (IsNewKeyPress(Keys.B))
                    return true;
                return false;
            }
        }

        public bool MarkReady
        {
            get
            {
                if (IsNewPadButtonPress(Buttons.X))
                    return true;
                if (IsNewKeyPress(Keys.X))
                    return true;
                return false;
            }
        }


        public bool btPauseGame
        {
            get
            {
                // Start is shared with GameStart and MenuSelect; the caller's game state decides
                // which one takes effect.
                if (IsNewPadButtonPress(Buttons.Start))
                    return true;
                if (IsNewKeyPress(Keys.P))
                    return true;
                return false;
            }
        }



        ////////////////////
        // Accumulated move section
        /////////////////////

        private void GetKeybordMove(ref Vector2 playerDir)
        {
            // Left has priority over Right when both are held. Diagonals are normalized to length
            // 1, so Left+Up gives about (-0.707, 0.707). Only the components set here change, so
            // the caller must pass a zeroed vector.
            if (keyState.IsKeyDown(Keys.Left))
            {
                if (keyState.IsKeyDown(Keys.Up))
                {
                    playerDir.Y = 1.0f;
                    playerDir.X = -1.0f;
                    playerDir.Normalize();
                }
                else if (keyState.IsKeyDown(Keys.Down))
                {
                    playerDir.Y = -1.0f;
                    playerDir.X = -1.0f;
                    playerDir.Normalize();
                }
                else
                    playerDir.X = -1.0f;
            }
            else
            {
                if (keyState.IsKeyDown(Keys.Right))
                {
                    if (keyState.IsKeyDown(Keys.Up))
                    {
                        playerDir.Y = 1.0f;
                        playerDir.X = 1.0f;
                        playerDir.Normalize();
                    }
                    else if (keyState.IsKeyDown(Keys.Down))
                    {
                        playerDir.Y = -1.0f;
                        playerDir.X = 1.0f;
                        playerDir.Normalize();
                    }
                    else
                        playerDir.X = 1.0f;
                }
                else
                {
                    // Without Left or Right only Y is set, and Up wins over Down.
                    if (keyState.IsKeyDown(Keys.Up))
                        playerDir.Y = 1.0f;
                    else if (keyState.IsKeyDown(Keys.Down))
                        playerDir.Y = -1.0f;
                }
            }
        }

        /// <summary>
        /// Analog movement comes from the left stick when a pad is connected. Otherwise it comes
        /// from the arrow keys, unless LeftShift is held, which hands the arrows to
        /// PlayerViewSelect.
        /// </summary>
        public Vector2 PlayerMoveAcc()
        {
            Vector2 playerDir = Vector2.Zero;
            if (padState.IsConnected)
            {
                // The stick is used even when centered, so a connected pad disables keyboard
                // movement entirely.
                playerDir = padState.ThumbSticks.Left;
            }
            else
            {                
                if (!keyState.IsKeyDown(Keys.LeftShift))
                {
                    GetKeybordMove(ref playerDir);
                }
            }
            // Negates Y so that up becomes negative: the Up key gives (0, -1), and a stick pushed
            // fully up gives Y = -1.
            playerDir.Y *= -1;
            return playerDir;
        }


        /// <summary>
        /// Counterpart of PlayerMoveAcc: the right stick with Y negated, or the arrow keys only
        /// while LeftShift is held. The keyboard vector is returned as GetKeybordMove builds it, so
        /// Up gives Y = 1.
        /// </summary>
        public Vector2 PlayerViewSelect()
        {
            Vector2 playerDir = new Vector2(0, 0);
            if (padState.IsConnected)
            {
                playerDir = padState.ThumbSticks.Right;
                playerDir.Y *= -1;
            }
            else
            {
                if (keyState.IsKeyDown(Keys.LeftShift))
                {
                    GetKeybordMove(ref playerDir);
                }
            }
            return playerDir;
        }


        /// <summary>
        /// Without a pad, LeftShift means both running and the view mode of the arrow keys.
        /// </summary>
        public bool IsPlayerRunning()
        {
            if (padState.IsConnected)
            {
                // True while the left stick is clicked in.
                return padState.IsButtonDown(Buttons.LeftStick);
            }
            else
            {
                return keyState.IsKeyDown(Keys.LeftShift);
            }
        }

        /// <summary>
        /// Held-state test, true every frame the direction is held; the keyboard is read only when
        /// no pad is connected.
        /// </summary>
        public bool btMoveLeft()
        {
            if (padState.IsConnected)
            {
                if (padState.IsButtonDown(Buttons.LeftThumbstickLeft))
                    return true;
            }
            else
            {
                if (keyState.IsKeyDown(Keys.Left))
                    return true;
            }
            return false;
        }

        public bool btMoveRight()
        {
            if (padState.IsConnected)
            {
                if (padState.IsButtonDown(Buttons.LeftThumbstickRight))
                    return true;
            }
            else
            {
                if (keyState.IsKeyDown(Keys.Right))
                    return true;
            }
            return false;
        }

        public bool btMoveUp()
        {
            if (padState.IsConnected)
            {
                if (padState.IsButtonDown(Buttons.LeftThumbstickUp))
                    return true;
            }
            else
            {
                if (keyState.IsKeyDown(Keys.Up))
                    return true;
            }
            return false;
        }

        public bool btMoveDown()
        {
            if (padState.IsConnected)
            {
                if (padState.IsButtonDown(Buttons.LeftThumbstickDown))
                    return true;
            }
            else
            {
                if (keyState.IsKeyDown(Keys.Down))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// New-press test on one device only: with a pad connected, Space is ignored; without one,
        /// the pad is not read. Space maps to A, and B, X and Y map to the same letter keys below.
        /// </summary>
        public bool btPressedButtonA()
        {
            if (padState.IsConnected)
            {
                // Search for a new pressed button
                if (padStateOld.IsButtonUp(Buttons.A) &&
                    padState.IsButtonDown(Buttons.A))
                    return true;
            }
            else
            {
                // Search for a new pressed key
                if (keyStateOld.IsKeyUp(Keys.Space) &&
                    keyState.IsKeyDown(Keys.Space))
                    return true;
            }
            return false;
        }

        public bool btPressedButtonB()
        {
            if (padState.IsConnected)
            {
                // Search for a new pressed button
                if (padStateOld.IsButtonUp(Buttons.B) &&
                    padState.IsButtonDown(Buttons.B))
                    return true;
            }
            else
            {
                // Search for a new pressed key
                if (keyStateOld.IsKeyUp(Keys.B) &&
                    keyState.IsKeyDown(Keys.B))
                    return true;
            }
            return false;
        }

        public bool btPressedButtonX()
        {
            if (padState.IsConnected)
            {
                // Search for a new pressed button
                if (padStateOld.IsButtonUp(Buttons.X) &&
                    padState.IsButtonDown(Buttons.X))
                    return true;
            }
            else
            {
                // Search for a new pressed key
                if (keyStateOld.IsKeyUp(Keys.X) &&
                    keyState.IsKeyDown(Keys.X))
                    return true;
            }
            return false;
        }

        public bool btPressedButtonY()
        {
            if (padState.IsConnected)
            {
                // Search for a new pressed button
                if (padStateOld.IsButtonUp(Buttons.Y) &&
                    padState.IsButtonDown(Buttons.Y))
                    return true;
            }
            else
            {
                // Search for a new pressed key
                if (keyStateOld.IsKeyUp(Keys.Y) &&
                    keyState.IsKeyDown(Keys.Y))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Three-state result: 2 on the frame the trigger first counts as down, 1 while it stays
        /// down, 0 when it is released or no pad is connected.
        /// </summary>
        public int RightTriggerFireButton()
        {
            if (padState.IsConnected)
            {
                // Search for a new pressed button
                if (padState.IsButtonDown(Buttons.RightTrigger))
                {
                    if (padStateOld.IsButtonUp(Buttons.RightTrigger))
                        return 2;
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Held tests with no keyboard fallback; they return false when no pad is connected.
        /// </summary>
        public bool RightTriggerPress()
        {
            return IsPadButtonDown(Buttons.RightTrigger);
        }

        public bool LeftTriggerPress()
        {
            return IsPadButtonDown(Buttons.LeftTrigger);
        }

        /// <summary>
        /// Analog trigger depth from 0 to 1, or 0 when no pad is connected.
        /// </summary>
        public float RightTriggerValue()
        {
            if (padState.IsConnected)
            {
                return padState.Triggers.Right;
            }
            return 0;
        }

        public float LeftTriggerValue()
        {
            if (padState.IsConnected)
            {
                return padState.Triggers.Left;
            }
            return 0;
        }

        /// <summary>
        /// Bumper, stick, Back and Start queries come in pairs: the btPressed and Once forms are
        /// true only on the first frame, and the Press forms every frame held. All of them are
        /// pad-only.
        /// </summary>
        public bool btPressedLeftBumper()
        {
            return IsNewPadButtonPress(Buttons.LeftShoulder);
        }

        public bool LeftBumperPress()
        {
            return IsPadButtonDown(Buttons.LeftShoulder);
        }

        public bool btPressedRightBumper()
        {
            return IsNewPadButtonPress(Buttons.RightShoulder);
        }

        public bool RightBumperPress()
        {
            return IsPadButtonDown(Buttons.RightShoulder);
        }

        public bool btPressedRightStick()
        {
            return IsNewPadButtonPress(Buttons.RightStick);
        }

        public bool RightStickPress()
        {
            return IsPadButtonDown(Buttons.RightStick);
        }

        public bool btPressedBackOnce()
        {
            return IsNewPadButtonPress(Buttons.Back);
        }

        public bool btPressedStartOnce()
        {
            return IsNewPadButtonPress(Buttons.Start);
        }


        /////////////////////
        // Detect New Input
        /////////////////////

        public bool IsNewPadButtonPress(Buttons button)
        {
            // Rising edge: the button was up in the previous snapshot and is down in the current
            // one. A disconnected pad always yields false.
            if (padState.IsConnected)
            {
                if (padStateOld.IsButtonUp(button) &&
                    padState.IsButtonDown(button))
                    return true;
            }
            return false;
        }

        public bool IsPadButtonDown(Buttons button)
        {
            if (padState.IsConnected)
            {
                if (padState.IsButtonDown(button))
                    return true;
            }
            return false;
        }

        public bool IsNewKeyPress(Keys key)
        {
            // Keyboard rising edge; unlike the pad tests it needs no connection check.
            return keyState.IsKeyDown(key) && keyStateOld.IsKeyUp(key);
        }

        public bool IsKeyPressed(Keys key)
        {
            return keyState.IsKeyDown(key);
        }

        /// <summary>
        /// downCheck true asks for the held state; false asks for a press that is new this frame.
        /// </summary>
        public bool IsKeyDownPressed(Keys key, bool downCheck)
        {
            if (downCheck)
                return IsKeyPressed(key);
            return IsNewKeyPress(key);
        }

        public bool IsXboxControlConnected()
        {
            return padState.IsConnected;
        }

        /////////////////////////
        // Section for vibrations with GamePad
        /////////////////////////

        /// <summary>Set a vibration to a GamePad.</summary>
		/// <param name="lowFreqMotorSpeed">Speed of the lower frequency motor. 0.0 to 1.0, and therefore represents the full range of the motor.</param>
		/// <param name="highFreqMotorSpeed">Speed of the higher frequency motor. 0.0 to 1.0, and therefore represents the full range of the motor.</param>
        public void SetVibration(float lowFreqMotorSpeed, float highFreqMotorSpeed, float vibrateSecTime, bool slowDown)
        {
            // A speed of 0 or less leaves that motor's stored state untouched. For example,
            // SetVibration(0.5f, 0, ...) changes only the low motor while the high one keeps its
            // running time, and both stored speeds are then sent.
            if (lowFreqMotorSpeed > 0.0f)
            {
                vibrateLowFreqMotorSpeed = lowFreqMotorSpeed;
                // Cealculate the down steps per time with a fix scale
                vibrateSecTimeLow = vibrateSecTime;
                // The fade rate is speed divided by duration: 0.8 over 2 s gives 0.4 per second,
                // so a 0.016 s frame removes 0.0064. It is used only when slowDown is true.
                vibrateMilliSecDecreaseLow = lowFreqMotorSpeed / vibrateSecTime;
                vibrateDecreaseLow = slowDown;
            }
            if (highFreqMotorSpeed > 0.0f)
            {
                vibrateHighFreqMotorSpeed = highFreqMotorSpeed;
                // Cealculate the down steps per time with a fix scale
                vibrateSecTimeHigh = vibrateSecTime;
                vibrateMilliSecDecreaseHigh = highFreqMotorSpeed / vibrateSecTime;
                vibrateDecreaseHigh = slowDown;
            }
            // Sends immediately without updating vibrateLowFreqMotorSet or
            // vibrateHighFreqMotorSet, so the next UpdateVibration resends whenever these speeds
            // differ from the ones it last sent.
            GamePad.SetVibration(playerIndex, vibrateLowFreqMotorSpeed, vibrateHighFreqMotorSpeed);
        }


        /// <summary>
        /// Call once per frame with elapsed seconds. Each motor's timer counts down; on expiry the
        /// speed drops to 0, otherwise an active fade lowers it linearly. Sends are throttled by
        /// vibrateUpdateTimer.
        /// </summary>
        public void UpdateVibration(float elapsedTimeSeconds)
        {
            // === Low frequenz ===
            if (vibrateSecTimeLow > 0.0f)
            {
                vibrateSecTimeLow -= elapsedTimeSeconds;
                // Expiry also clears the fade flag, so the fade step below is skipped this frame.
                if (vibrateSecTimeLow <= 0.0f)
                {
                    vibrateSecTimeLow = 0.0f;
                    vibrateLowFreqMotorSpeed = 0.0f;
                    vibrateDecreaseLow = false;
                }
                if (vibrateDecreaseLow)
                {
                    vibrateLowFreqMotorSpeed -= elapsedTimeSeconds * vibrateMilliSecDecreaseLow;
                    // Clamped at 0 because a long frame can overshoot: 0.1 left at 0.4 per second
                    // with a 0.5 s frame would go to -0.1.
                    if (vibrateLowFreqMotorSpeed < 0.0f)
                    {
                        vibrateLowFreqMotorSpeed = 0.0f;
                        vibrateDecreaseLow = false;
                    }
                }
            }
            // === High frequenz ===
            if (vibrateSecTimeHigh > 0.0f)
            {
                vibrateSecTimeHigh -= elapsedTimeSeconds;
                if (vibrateSecTimeHigh <= 0.0f)
                {
                    vibrateSecTimeHigh = 0.0f;
                    vibrateHighFreqMotorSpeed = 0.0f;
                    vibrateDecreaseHigh = false;
                }
                if (vibrateDecreaseHigh)
                {
                    vibrateHighFreqMotorSpeed -= elapsedTimeSeconds * vibrateMilliSecDecreaseHigh;
                    if (vibrateHighFreqMotorSpeed < 0.0f)
                    {
                        vibrateHighFreqMotorSpeed = 0.0f;
                        vibrateDecreaseHigh = false;
                    }
                }
            }
            // While the 0.1 s refresh runs, speeds keep decaying but nothing is sent. On expiry,
            // vibrateLowFreqMotorSet is offset by 0.1 so it cannot equal the current speed, which
            // forces the check below to resend.
            if (vibrateUpdateTimer > 0.0f)
            {
                vibrateUpdateTimer -= elapsedTimeSeconds;
                if (vibrateUpdateTimer <= 0.0f)
                {
                    vibrateUpdateTimer = 0.0f;
                    vibrateLowFreqMotorSet = vibrateLowFreqMotorSpeed + 0.1f;
                }
                else
                    return;
            }
            // Sends only when a speed changed since the last send, or when the refresh forced it.
            if (vibrateLowFreqMotorSpeed != vibrateLowFreqMotorSet ||
                vibrateHighFreqMotorSpeed != vibrateHighFreqMotorSet)
            {               
                GamePad.SetVibration(playerIndex, vibrateLowFreqMotorSpeed, vibrateHighFreqMotorSpeed);
                vibrateLowFreqMotorSet = vibrateLowFreqMotorSpeed;
                vibrateHighFreqMotorSet = vibrateHighFreqMotorSpeed;

                /* Refresh the vibration becaue there maybe a timing problem with automatic situation awareness */
                if (vibrateLowFreqMotorSet != 0.0f ||
                    vibrateHighFreqMotorSet != 0.0f)
                    vibrateUpdateTimer = 0.100f;
            }
        }

        /// <summary>
        /// Sends 0.1 and then 0 to both motors without touching stored speeds or timers, so a later
        /// UpdateVibration can send the stored speeds again, for example when the refresh timer
        /// expires.
        /// </summary>
        public void PauseVibration()
        {
            GamePad.SetVibration(playerIndex, 0.1f, 0.1f);
            GamePad.SetVibration(playerIndex, 0.0f, 0.0f);
        }

        // Only to stop a vibration
        public void StopVibration()
        {
            // Clears timers, speeds and fade flags of both motors. vibrateLowFreqMotorSet,
            // vibrateHighFreqMotorSet and the refresh timer keep their values, so if the last sent
            // speeds were non-zero, the next UpdateVibration sends zero once more.
            vibrateLowFreqMotorSpeed    = 0.0f;
            vibrateSecTimeLow = 0.0f;
            vibrateLowFreqMotorSpeed = 0.0f;
            vibrateDecreaseLow = false;
            vibrateHighFreqMotorSpeed = 0.0f;
            vibrateSecTimeHigh = 0.0f;
            vibrateHighFreqMotorSpeed = 0.0f;
            vibrateDecreaseHigh = false;
            GamePad.SetVibration(playerIndex, 0.0f, 0.0f);
        }

        // Only to stop a vibration
        static public void StopAllVibration()
        {
            // Static, so it needs no instance and covers all four indices; any exception is caught
            // and discarded, and callers get no error.
            try
            {
                GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);
                GamePad.SetVibration(PlayerIndex.Two, 0.0f, 0.0f);
                GamePad.SetVibration(PlayerIndex.Three, 0.0f, 0.0f);
                GamePad.SetVibration(PlayerIndex.Four, 0.0f, 0.0f);
            }
            catch (Exception ) {}
        }

    }
}
