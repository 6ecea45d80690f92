/*
 * Component that only stores a testPlane reference set in the Inspector; it declares no methods.
 */
using UnityEngine;

public class EtceteraGUIManagerTwo : MonoBehaviour
{

	public GameObject testPlane;
}
