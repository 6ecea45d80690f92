/*
 * Instructor character sprite with a default stance and a talking stance. ShowTalking activates
 * the "Talking" child, gathers the PackedSprites under the object, plays the base "Talking"
 * animation and fades them in. Show stops the base animation and fades in whatever sprites were
 * last gathered. Hide fades them out and deactivates the object when the fade ends, while
 * HideImmediate does the same at once. PlayTalkAnim reads m_activeChild, so it needs a prior
 * SetTalkingStance.
 */
using System.Collections;
using UnityEngine;

public class PipeGUI_Instructor : MonoBehaviour 
{
    private PackedSprite m_base;
    private GameObject m_activeChild;
    private PackedSprite[] m_sprites;
    public bool m_hidden;

    // Use this for initialization
    void Start () 
    {
        if(m_hidden)
        {
            gameObject.SetActiveRecursively(false);
        }
        m_base = gameObject.GetComponent<PackedSprite>();
    }

    public void Show()
    {
        SetDefaultStance();
        ShowSprites();
    }

    public void ShowTalking()
    {
        SetTalkingStance();
        ShowSprites();
    }

    private void ShowSprites()
    {
        if(m_sprites != null)
        {
            foreach(PackedSprite sprite in m_sprites)
            {
                FadeSpriteAlpha.Do(sprite, EZAnimation.ANIM_MODE.To, Color.white, EZAnimation.cubicInOut, 0.2f);
            }
        }
    }

    public void Hide()
    {
        Color hidden = new Color(0,0,0,0);
        // Only the first sprite's fade gets the callback, so OnHideComplete runs once. All fades
        // last 0.2 s and end together. With no sprites gathered, nothing is deactivated.
        EZAnimation.CompletionDelegate callback = OnHideComplete;
        if(m_sprites != null)
        {
            foreach(PackedSprite sprite in m_sprites)
            {
                FadeSpriteAlpha.Do(sprite, EZAnimation.ANIM_MODE.To, hidden, EZAnimation.cubicInOut, 0.2f, 0, null, callback);
                callback = null;
            }
        }
    }

    public void HideImmediate()
    {
        StopAllCoroutines();
        if (m_sprites != null)
        {
            foreach (PackedSprite sprite in m_sprites)
            {
                // White at zero alpha matches the hidden look, so a later fade to white brings the
                // sprites back.
                sprite.SetColor(new Color(1,1,1,0));
            }
        }
        OnHideComplete(null);
    }

    public void SetTalkingStance()
    {
        if(m_activeChild != null)
        {
            m_activeChild.SetActiveRecursively(false);
            m_activeChild = null;
        }

        m_activeChild = m_base.transform.FindChild("Talking").gameObject;
        m_activeChild.SetActiveRecursively(true);
        gameObject.active = true;
        // The sprites are gathered after the child is activated, because GetComponentsInChildren
        // skips inactive objects by default. This way the talking parts are included.
        m_sprites = gameObject.GetComponentsInChildren<PackedSprite>();
        m_base.PlayAnim("Talking");
    }

    public void PlayTalkAnim()
    {
        StartCoroutine(PlayTalkAnimImpl());
    }

    private IEnumerator PlayTalkAnimImpl()
    {
        // wait for the sprite anims to be prepared.
        yield return null;

        // This throws if SetDefaultStance cleared m_activeChild after the coroutine started.
        GameObject moustache = m_activeChild.transform.FindChild("Moustache").gameObject;
        TransitionPlayer player = moustache.GetComponent<TransitionPlayer>();
        player.Play(player.FindIndex("Talking"), false);
    }

    public void SetDefaultStance()
    {
        if(m_activeChild != null)
        {
            m_activeChild.SetActiveRecursively(false);
            m_activeChild = null;
        }
        gameObject.active = true;

        m_base.StopAnim();
    }

    private void OnHideComplete(EZAnimation _anim)
    {
        gameObject.SetActiveRecursively(false);
    }
}
