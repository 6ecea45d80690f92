/*
 * Places one grapple button in each screen corner that a human player controls, showing that
 * player's vehicle colour. This happens only with more than one human and no active gamepad.
 */
using UnityEngine;

[AddComponentMenu("GUI/In Race Grapple Buttons")]
public class InRaceGrappleButtons : MonoBehaviour
{
	public GameObject m_grappleButton;

	public void Configure(RaceManager raceManager, TouchInputManager inputManager)
	{
		int numHumans = inputManager.NumHumans;
		if (numHumans > 1 && !UIGamepadManager.IsGamepadActive)
		{
			for (int i = 0; i != numHumans; i++)
			{
				TouchInputManager.CornerMask cornerMask = inputManager.GetCornerMask(i);
				int colourIndex = raceManager.GetVehicle(i).ColourIndex;
				for (int j = 0; j != 4; j++)
				{
				    // Bit j of the corner mask selects corner j, so a mask of 5 gives buttons in
				    // corners 0 and 2.
				    if ((1 << j & (int)cornerMask) != 0)
				    {
						GameObject button = (GameObject)UnityEngine.Object.Instantiate(this.m_grappleButton);
						PackedSprite buttonSprite = button.GetComponent<PackedSprite>();
						buttonSprite.defaultAnim = colourIndex;
						buttonSprite.PlayAnim(colourIndex);
						float aspect = (float)Screen.width / (float)Screen.height;
						float buttonWidth = buttonSprite.width + 5f;
						float buttonHeight = buttonSprite.height + 5f;
						// x and y are the positive corner, inset by half the button size plus 5
						// padding. The switch mirrors them: corner 0 has both negative, 1 negative
						// y, 2 negative x, 3 neither, each with its own z rotation.
						float x = 100f * aspect - buttonWidth * 0.5f;
						float y = 100f - buttonHeight * 0.5f;
						float z = 0f;
						switch (j)
						{
						case 0:
							x = -x;
							y = -y;
							z = 270f;
							break;
						case 1:
							y = -y;
							break;
						case 2:
							x = -x;
							z = 180f;
							break;
						case 3:
							z = 90f;
							break;
						}
						Vector3 eulerAngles = buttonSprite.transform.eulerAngles;
						eulerAngles.z = z;
						buttonSprite.transform.eulerAngles = eulerAngles;
						button.transform.parent = base.transform;
						button.transform.position = new Vector3(x, y, 0f);
					}
				}
			}
		}
	}
}
