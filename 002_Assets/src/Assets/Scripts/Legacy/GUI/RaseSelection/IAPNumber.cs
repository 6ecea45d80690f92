// The products that PipeGUI_InstructorIAP offers, by index into its m_productInfo list
public enum IAPNumber
{
	ID_PowerUps = 0,	// unlocks what the tour points lock
	ID_Lower_1 = 1		// the full version, for what the demo locks
}
