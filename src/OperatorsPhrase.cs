/// <summary>
/// One voice line of the operator: the sound's name and the pause after it, in seconds.
/// </summary>
public class OperatorsPhrase
{
	public string PhraseName { get; private set; }
	public float DelayAfterPhrase { get; private set; }

	public OperatorsPhrase(string phraseName, float delayAfterPhrase = 0f)
	{
		PhraseName = phraseName;
		DelayAfterPhrase = delayAfterPhrase;
	}
}
