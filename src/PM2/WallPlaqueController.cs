/*
 * Localizes the TextMesh labels on the direct children of a wall plaque when the entity starts.
 * The current text is used as the key in the "wallplaques" table. For a non-default language, the
 * font and material may also be swapped.
 */
using UnityEngine;

namespace PM2
{
	//---------------------------------------------------------------
	public class WallPlaqueController : PM2EntityBehavior
	{
		//-----------------------------------------------------------
		public bool _ShouldLocalizeText = true;

		//-----------------------------------------------------------
		protected override void EntityStart()
		{
			base.EntityStart();

			if (_ShouldLocalizeText)
			{
				//iterate through children
				foreach(Transform child in transform)
				{
					if(child && child.gameObject)
					{
						//if they are text, localize
						TextMesh text = child.gameObject.GetComponent<TextMesh>();
						if(text)
						{
							// The text is replaced by its translation, so it must be a valid key
							// when EntityStart runs.
							text.text = K.Lang.GetStr("wallplaques", text.text);
							// A swap needs a non-default language, the config switch left on and a
							// localized font set. Font and material change together so the glyphs
							// match their texture.
							if(!K.Lang.IsCurrentLanguageDefault() && K.Globals.sCfg.GetBool("LOCALIZATION.ChangeFontForNonDefault", true) && PM2GameController.Get()._LocalizedWallplaqueFont != null)
							{
								text.font = PM2GameController.Get()._LocalizedWallplaqueFont;
								text.renderer.material = PM2GameController.Get()._LocalizedWallplaqueMaterial;
							}
						}
					}
				}
			}
		}
	}
}
