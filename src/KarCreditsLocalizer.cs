using UnityEngine;
using K;
using Teldelin;


/// <summary>
/// On Start, replaces the text under this object with strings from the "credits" category.
/// </summary>
public class KarCreditsLocalizer : MonoBehaviour {

	protected const string sCat = "credits";

	void Start () {
		// A dfGUIManager on this object selects the Daikon Forge path. Otherwise Unity UI Text
		// components are localized.
		if(gameObject.GetComponent<dfGUIManager>() != null)
		{
			LocalizeDF(gameObject);
		}
		else 
		{
			LocalizeUnityUI(gameObject);
		}

	}

	protected void LocalizeUnityUI(GameObject inGui)
	{
		// Objects whose name starts with "_" are skipped together with their whole subtree.
		if(inGui.name.StartsWith("_"))
		{
			return;
		}

		UnityEngine.UI.Text textComp = inGui.GetComponent<UnityEngine.UI.Text>();
		if(textComp)
		{
            // We've set language key as the text value, in untiy 5 text it's kinda limited support for fallback values
            // So by convention a leading ## in gui text will cause the ID of the object to be derived instead
            string langKey = textComp.text.StartsWith("##") ? textComp.text.Substring(2) : textComp.name;
            // Keys are lowercased. Text "##Title" gives "title"; otherwise the object name is
            // used, e.g. "Lead" gives "lead".
            langKey = langKey.ToLower();
            textComp.text = Lang.GetStr(sCat,langKey);
		}
		
		foreach(Transform t in inGui.transform)
		{
			LocalizeUnityUI(t.gameObject);
		}
	}

	protected void LocalizeDF(GameObject inGui)
	{
		// Same "_" rule as the Unity UI path, skipping the subtree.
		if(inGui.name.StartsWith("_"))
		{
			return;
		}

		dfLabel textComp = inGui.GetComponent<dfLabel>();
		if(textComp)
		{
			// We've set language key as the text value, in untiy 5 text it's kinda limited support for fallback values
			// So by convention a leading ## in gui text will cause the ID of the object to be derived instead
			string langKey = textComp.Text.StartsWith("##") ? textComp.Text.Substring(2) : textComp.name;
			langKey = langKey.ToLower();
			textComp.Text = Lang.GetStr(sCat,langKey);
		}
		
		// An object carrying both label types has both localized with the same rule.
		dfRichTextLabel textComp2 = inGui.GetComponent<dfRichTextLabel>();
		if(textComp2)
		{
            string langKey = textComp2.Text.StartsWith("##") ? textComp2.Text.Substring(2) : textComp2.name;
            langKey = langKey.ToLower();
            textComp2.Text = Lang.GetStr(sCat,langKey);
		}
	
		foreach(Transform t in inGui.transform)
		{
			LocalizeDF(t.gameObject);
		}

	
	}

}
