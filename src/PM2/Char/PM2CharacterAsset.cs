using K;

namespace PM2.Char
{
	// A character as authored: its ID, conversation, whether it reports illicit acts, and its starting charvars.
	[System.Serializable]
	public class PM2CharacterAsset
	{
		public string _CharID;
		public K.Convo.KConversation _Conversation;
		public bool _CanSpotIllicitActions = true;
		public CIStrStrMap _DefaultCharVars = new CIStrStrMap();
	}
}
