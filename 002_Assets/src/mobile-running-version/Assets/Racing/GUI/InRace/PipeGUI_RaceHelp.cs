using UnityEngine;

// The race description shown by InRaceHelp before a race: name, race type, medal objectives and hints.
[AddComponentMenu("GUI/PipeGUI/Race Help")]
public class PipeGUI_RaceHelp : MonoBehaviour
{
	public SpriteText			m_raceName;
	public SpriteText			m_raceDescription;
	public PackedSprite			m_raceType;
	public SpriteText[]			m_objectives;	// gold, silver, bronze
	public GameObject			m_objectivesRoot;
	public SpriteText			m_hint;

	public void SetRace(RaceEvent _race)
	{
		if (_race == null)
		{
			return;
		}

		if (m_raceName != null)
		{
			m_raceName.Text = _race.DisplayName;
		}
		if (m_raceDescription != null)
		{
			m_raceDescription.Text = _race.GetRaceTypeText();
		}
		if (m_raceType != null)
		{
			UVAnimation anim = m_raceType.GetAnim(_race.m_objective.ToString());
			if (anim != null)
			{
				m_raceType.PlayAnim(anim);
				m_raceType.defaultAnim = anim.index;
			}
		}

		bool showObjectives = _race.AwardMedals && !_race.NoGrade;
		bool timed = _race.AwardPointsType != RaceEvent.PointsType.Position;
		if (m_objectivesRoot != null)
		{
			m_objectivesRoot.SetActiveRecursively(showObjectives);
		}
		if (m_objectives != null)
		{
			for (int i = 0; i < m_objectives.Length; ++i)
			{
				if (m_objectives[i] == null)
				{
					continue;
				}
				bool hasObjective = showObjectives && (!timed || (_race.m_times != null && i < _race.m_times.Length));
				m_objectives[i].gameObject.active = hasObjective;
				if (hasObjective)
				{
					m_objectives[i].Text = _race.GetObjectiveText(i, true);
				}
			}
		}

		if (m_hint != null)
		{
			string hint = _race.GetHintText();
			m_hint.gameObject.active = hint.Length > 0;
			m_hint.Text = hint;
		}
	}
}
