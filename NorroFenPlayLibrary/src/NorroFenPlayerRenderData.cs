/*
 * Groups what drawing one player view needs: eye position, camera yaw, pitch, roll and
 * field-of-view angles, and the NorroFenPlayer whose view it is.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using LanveLio;

namespace NorroFenPlayLibrary
{
	public struct NorroFenPlayerRenderData
	{
		public Vector3 playerEye;

		// Sichtwinkel
		public float cameraLeftRightAngle;
		public float cameraUpDownAngle;
		public float cameraRoleAngle;
		public float cameraFieldOfViewAngle;

		// Welcher Player wird gezeichnet
		public NorroFenPlayer teamPlayerCameraView;
	}
}
