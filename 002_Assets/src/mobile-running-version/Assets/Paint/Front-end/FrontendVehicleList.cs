/*
 * Drives the front-end vehicle carousel. Start fills a UIScrollList with nine items in
 * m_vehicleOrder order and scrolls to the saved vehicle. Update then plays rail clicks, drives the
 * rail animation and flickers a sign from time to time. Snapping an item saves its vehicle index,
 * and a gamepad hotkey, registered while enabled, changes the paint colour of the snapped vehicle.
 */
using System;
using System.Collections;
using UnityEngine;

public class FrontendVehicleList : MonoBehaviour
{
    [Serializable]
    public class ButtonHandler : IUIGamepadHotkey
    {
        [NonSerialized]
        public FrontendVehicleList m_owner;

        public string m_keyName;

        public bool IsHotkeyActive
        {
            get {
                return true;
            }
        }

        public int HotkeyLayer
        {
            get {
                return 0;
            }
        }

        public string HotkeyName
        {
            get {
                return this.m_keyName;
            }
        }

        public void OnEvent(POINTER_INFO.INPUT_EVENT _event)
        {
            if (_event == POINTER_INFO.INPUT_EVENT.TAP)
                this.m_owner.NextVehicleColour();
        }
    }
	private Collider[] m_colliders;

	public GameObject m_listItemPrefab;

	private UIScrollList m_list;

	public int[] m_vehicleOrder;

	public AudioBank m_railClick;

	private AudioPlayer m_audioPlayer;

	public AudioBank m_railSelect;

	private int m_lastClickScrollPosition;

	public float m_railClickFrequency = 0.015f;

	public Animation m_railAnimation;

	public float m_railAnimationSpeedScale = 10f;

	public Renderer m_signRenderer;

	public PipeGUI_InstructorWelcome m_instructor;

	private float m_flickerTime;

	public AudioBank m_signFlicker1;

	public AudioBank m_signFlicker2;

	public ParticleSystem m_signSparks;

	public FrontendVehicleList.ButtonHandler m_changeColourHotkey;

	private Vector3 m_lastMoverPosition;

	private bool m_registered;

	private void Awake()
	{
		this.m_audioPlayer = base.GetComponent<AudioPlayer>();
		if (this.m_audioPlayer == null)
			this.m_audioPlayer = base.gameObject.AddComponent<AudioPlayer>();
		this.m_changeColourHotkey.m_owner = this;
	}

	protected virtual void OnDestroy()
	{
		if (this.m_registered)
		{
			UIGamepadManager.Unregister(this.m_changeColourHotkey);
			this.m_registered = false;
		}
	}

	protected virtual void OnEnable()
	{
		UIGamepadManager.Register(this.m_changeColourHotkey);
		this.m_registered = true;
	}

	protected virtual void OnDisable()
	{
		UIGamepadManager.Unregister(this.m_changeColourHotkey);
		this.m_registered = false;
	}

	private IEnumerator Start()
	{
		int scrollToIndex = 0;
		UIScrollList list = base.GetComponent<UIScrollList>();
		// Exactly nine items are created, so m_vehicleOrder needs at least nine entries. The last
		// entry equal to Settings.VehicleStyleIndex picks the starting item, otherwise item 0.
		for (int i = 0; i < 9; i++)
		{
			IUIListObject listObj = list.CreateItem(this.m_listItemPrefab);
			FrontendListItem listItem = listObj.gameObject.GetComponent<FrontendListItem>();
			listItem.VehicleIndex = this.m_vehicleOrder[i];
			if (Settings.VehicleStyleIndex == this.m_vehicleOrder[i])
				scrollToIndex = i;
		}
		list.ScrollToItem(scrollToIndex, 0f);
        // m_list and the snap delegate are set one frame after the initial scroll, so Update stays
        // idle until then. The click baseline comes from the settled position, so no click plays
        // at start.
        yield return null;
        list.AddItemSnappedDelegate(new UIScrollList.ItemSnappedDelegate(this.OnItemSnapped));
        this.m_list = list;
        this.m_lastClickScrollPosition = Mathf.RoundToInt(list.ScrollPosition / this.m_railClickFrequency);
        this.m_flickerTime= 4f;
	}

	private void Update()
	{
		if (this.m_list != null)
		{
			float scrollPosition = this.m_list.ScrollPosition;
			// Scroll position is cut into steps of m_railClickFrequency. At 0.015, position 0.30
			// is step 20, and each change of step plays one click.
			int clickPosition = Mathf.RoundToInt(scrollPosition / this.m_railClickFrequency);
			if (this.m_railAnimation != null && base.transform.GetChildCount() > 0)
			{
				Vector3 position = base.transform.GetChild(0).position;
				Vector3 moverDelta = position - this.m_lastMoverPosition;
				// Speed follows the first child's world x movement since the last frame, scaled by
				// m_railAnimationSpeedScale. It is negative when the child moves left.
				float speed = Vector3.Dot(moverDelta, Vector3.right) * this.m_railAnimationSpeedScale;
				this.m_lastMoverPosition = position;
				foreach (AnimationState animationState in this.m_railAnimation)
				{
					animationState.speed = speed;
				}
			}
			if (clickPosition != this.m_lastClickScrollPosition)
			{
				if (this.m_railClick != null)
					this.m_audioPlayer.PlayRandomGUIClip(this.m_railClick, 1f, 1f);
				this.m_lastClickScrollPosition = clickPosition;
			}
			this.m_signRenderer.enabled = (scrollPosition < 0.95f);
			this.m_flickerTime -= Time.deltaTime;
			// The first flicker comes 4 s after Start, then one every 4 to 6 s at random.
			if (this.m_flickerTime <= 0f)
			{
				base.StartCoroutine(this.DoSignFlicker());
				this.m_flickerTime = UnityEngine.Random.Range(4f, 6f);
			}
		}
	}

	private IEnumerator DoSignFlicker()
	{
		// About 30% of flickers use the alternate sound, a longer count and a one-second pause
		// after step 4.
		bool alternate = UnityEngine.Random.value < 0.3f;
		if (alternate && this.m_signFlicker2 != null)
			this.m_audioPlayer.PlayRandomClip(this.m_signFlicker2, 1f, 1f);
		else if (this.m_signFlicker1 != null)
			this.m_audioPlayer.PlayRandomClip(this.m_signFlicker1, 1f, 1f);
		int count = UnityEngine.Random.Range(alternate ? 8 : 6, 12);
		// Clearing the low bit rounds count down to even, so dim and bright steps pair up.
		// Range(6,12) gives 6 to 11, which becomes 6, 8 or 10.
		count &= -2;
		for (int i = 0; i < count; i++)
		{
			// Each step lasts 25 to 50 ms, and t runs from 1 to 0. Even steps dim from near full
			// to near zero. Odd steps swap the bounds to brighten again with sparks, and the last
			// step ends at exactly full.
			float upper = i + 1 == count ? 1f : UnityEngine.Random.Range(0.9f, 1f);
			float lower = UnityEngine.Random.Range(0f, 0.1f);
			float flickerTime = UnityEngine.Random.Range(0.025f, 0.05f);
			float ft = flickerTime;
			if ((i & 1) == 1)
			{
				float temp = upper;
				upper = lower;
				lower = temp;
				if (this.m_signSparks != null)
					this.m_signSparks.Emit(4);
			}
			while (flickerTime > 0f)
			{
				this.m_signRenderer.material.color = Color.white * Mathf.SmoothStep(lower, upper, flickerTime / ft);
				flickerTime -= Time.deltaTime;
				yield return null;
			}
			if (alternate && i == 4)
			{
				yield return YieldCache.WaitForOneSecond;
                if (this.m_signFlicker1 != null)
                    this.m_audioPlayer.PlayRandomClip(this.m_signFlicker1, 1f, 1f);
			}
		}
		this.m_signRenderer.material.color = Color.white;
	}

	/// <summary>
	/// Disabling caches the child colliders and switches them off. Enabling turns exactly that
	/// cached set back on and clears it. Calling again with the same value does nothing.
	/// </summary>
	public void EnableInput(bool _enable)
	{
		if (_enable)
		{
			if (this.m_colliders != null)
			{
				Collider[] colliders = this.m_colliders;
				for (int i = 0; i < colliders.Length; i++)
				{
					Collider collider = colliders[i];
					collider.enabled = true;
				}
				this.m_colliders = null;
			}
		}
		else if (this.m_colliders == null)
		{
			this.m_colliders = base.gameObject.GetComponentsInChildren<Collider>();
			if (this.m_colliders != null)
			{
				Collider[] colliders2 = this.m_colliders;
				for (int j = 0; j < colliders2.Length; j++)
				{
					Collider collider2 = colliders2[j];
					collider2.enabled = false;
				}
			}
		}
	}

	private void OnItemSnapped(IUIListObject _item)
	{
		Settings.VehicleStyleIndex = _item.gameObject.GetComponent<FrontendListItem>().VehicleIndex;
		if (this.m_railSelect != null)
			this.m_audioPlayer.PlayRandomGUIClip(this.m_railSelect, 1f, 1f);
	}

	private void OnSignClicked()
	{
		Debug.Log("Sign Clicked");
		this.m_instructor.OpenDialog(Language.Get("ID_SelectVehicleHint"));
	}

	public void NextVehicleColour()
	{
		// Does nothing when no item is snapped. m_list must already be set by Start.
		IUIListObject snappedItem = this.m_list.SnappedItem;
		if (snappedItem != null)
		{
			FrontendListItem listItem = snappedItem.gameObject.GetComponent<FrontendListItem>();
			listItem.Brace.Hoist.PaintNextColour();
		}
	}
}
