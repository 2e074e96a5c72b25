/*
 * Inspector data for one vignette: a pause flag, title and category, view and close sounds, and a
 * GUI template with textures to replace, each keyed by a string.
 */
using UnityEngine;

namespace PM2.Vignette
{
  public class PM2VignetteObject : MonoBehaviour
  {
    public bool _ShouldPauseGame;

    public string _Title;
    public string _Category;
    public bool _ShouldLocalize = true;
    public AudioClip _SfxView;
    public AudioClip _SfxClose;

    [System.Serializable]
    public class CPairStrTex : K.CPair<string, Texture2D> {} 

    [Header("Template")]
    public GameObject _GuiTemplate; 
    public System.Collections.Generic.List<CPairStrTex> _TemplateImgReplace; 

    /// <summary>
    /// A null or empty title is returned unchanged; any other title is used as a key into the
    /// "vignettes" string table.
    /// </summary>
    public string GetTitleLocalized()
    {
      if(!string.IsNullOrEmpty(_Title))
      {
        return K.Lang.GetStr("vignettes", _Title);
      }
      else
      { 
        return _Title;
      }
    }


    void Start () {
    
    }
    
    // Update is called once per frame
    void Update () {
    
    }
  }
}
