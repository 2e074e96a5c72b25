/*
 * Binds one config variable to a dfCheckbox, dfSlider or dfTextbox on the same object. Start
 * validates the setup and loads the stored value into the control through SetFromCfg. Only after
 * that does it subscribe to the control's change event, so the initial load does not write back.
 * Every later change runs SetToCfg, which reads the control, writes the variable to Globals.sCfg
 * and broadcasts KConfigChanged. Numeric variables are linearly remapped between the [_VarMin,
 * _VarMax] range and the slider's own range, and an optional child label named Value shows the
 * result.
 */
using UnityEngine;
using K;
using PM2;
using Teldelin.Interactable;
using Teldelin;

namespace Teldelin.Gui
{
public class KarGuiConfigControl : MonoBehaviour
{
  public enum EType
  {
    Bool,
    Float,
    String,
    Int
  }

  public enum EDisplayValueType
  {
    Float,
    Int,
    Percent
  }

  public string _VarName = null;
  public string _VarDefaultValue = null;
  public string _VarValue = null;
  /// <summary>
  /// Selects which control SetFromCfg and SetToCfg look for; Int and Float both use a slider.
  /// </summary>
  public EType _VarType;
  public float _VarMin = 0f;
  public float _VarMax = 100f;
  /// <summary>
  /// Only affects the Value label; Percent shows the 0..1 slider fraction rather than the variable
  /// itself.
  /// </summary>
  public EDisplayValueType _DisplayAs = EDisplayValueType.Float;
  
  protected dfLabel _lblValue = null;

  void Start()
  {
    if (!IsLegit())
    {
      Log.Error("KarGuiConfigControl for Var [" + _VarName + "] is of type [" + _VarType.ToString() + "] and Default Value [" + _VarDefaultValue 
                + "]  and range [" + _VarMin + "-" + _VarMax + "] is not setup correctly.");

      // Returning here leaves no handlers attached, so the control never writes to the config.
      return;
    }

    // May stay null, in which case UpdateValueLabel does nothing.
    _lblValue = Unity.GetChildComponentRecursive<dfLabel>(gameObject, "Value");
    
    SetFromCfg();

    dfCheckbox checkBox = gameObject.GetComponent<dfCheckbox>();
    if (checkBox != null){
      checkBox.CheckChanged += HandleValueChanged;
    }

    dfSlider slider = gameObject.GetComponent<dfSlider>();
    if (slider != null){
      slider.ValueChanged += HandleValueChanged;
    }

    dfTextbox textBox = gameObject.GetComponent<dfTextbox>();
    if (textBox != null){
      textBox.TextChanged += HandleValueChanged;
    }
  }


  /// <summary>
  /// Generic so one method fits the checkbox, slider and textbox event signatures; the passed value
  /// is ignored and SetToCfg re-reads the control itself.
  /// </summary>
  private void HandleValueChanged<T>(dfControl control, T value)
  {
    SetToCfg();
  }
  
  protected bool IsLegit()
  {
    // min >= max is rejected because both remaps divide by _VarMax - _VarMin, which must be
    // positive.
    if (string.IsNullOrEmpty(_VarName) || _VarMin >= _VarMax)
      return false;
    
    return true;
  }

  protected void UpdateValueLabel(float inV, float inP)
  {
    if (_lblValue == null){
      return;
    }

    switch(_DisplayAs){
    case EDisplayValueType.Float:
      _lblValue.Text = inV.ToString();
      break;

    case EDisplayValueType.Int:
      // The cast truncates toward zero, so 42.9 shows as 42.
      _lblValue.Text = ((int)inV).ToString();
      break;

    case EDisplayValueType.Percent:
      // inP is the 0..1 fraction: 0.255 becomes 25.5, which is truncated and shown as 25%.
      _lblValue.Text = ((int)(inP * 100)).ToString() + "%";
      break;
    }
  }

  protected void SetFromCfg()
  {
    if (!IsLegit())
      return;
    
    _VarValue = Globals.sCfg.GetStr(_VarName, _VarDefaultValue);

      if (_VarType == EType.Bool){

        _VarValue = string.IsNullOrEmpty(_VarValue) ? "false" : _VarValue.ToLower();
        dfCheckbox ctlCheckbox = gameObject.GetComponent<dfCheckbox>();
        if (ctlCheckbox == null){
            Log.Error("KarGuiConfigControl for Var [" + _VarName + "] is of type [" + _VarType.ToString() + "] but it doesn't have dfCheckbox!");
        }
        else{
          // Only "true" or "1" checks the box; the value was lowered above, so "TRUE" also counts,
          // while any other text leaves the box unchecked.
          ctlCheckbox.IsChecked = (_VarValue == "true" || _VarValue == "1" );
        }
      }
      else if (_VarType == EType.Int || _VarType == EType.Float){
        
        dfSlider ctlSlider = gameObject.GetComponent<dfSlider>();
        if (ctlSlider == null){
            Log.Error("KarGuiConfigControl for Var [" + _VarName + "] is of type [" + _VarType.ToString() + "] but it doesn't have dfSlider!");
        }
        else{
          // Settings are written with invariant numbers; a missing or unreadable value reads as 0.
          float v;
          float.TryParse(_VarValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v);

          // Remap it
          float p = (v - _VarMin) / (_VarMax  - _VarMin);
          // Example: with a var range of 0..100, a stored "25" and a slider range of 0..1, p is
          // 0.25 and the slider value is 0.25. A stored value outside the var range gives p
          // outside 0..1 and is not clamped here.
          ctlSlider.Value = ctlSlider.MinValue + ((ctlSlider.MaxValue - ctlSlider.MinValue) * p);

          /// Make it follow
          if (ctlSlider.Thumb){
            Vector3 pos = ctlSlider.Thumb.Position;
            
            //...Set X pos
            pos.x = ctlSlider.Width * p - (ctlSlider.Thumb.Width/2);
            // Centres the thumb on the fraction: width 200, thumb width 20 and p 0.25 put it at x
            // = 50 - 10 = 40.
            ctlSlider.Thumb.Position = pos;
          }
          
          ctlSlider.Invalidate();

          // The label shows the parsed variable value, not the slider value.
          UpdateValueLabel(v, p);
        }

      }
      else if (_VarType == EType.String){
        dfTextbox ctlTextbox = gameObject.GetComponent<dfTextbox>();
        if (ctlTextbox == null){
            Log.Error("KarGuiConfigControl for Var [" + _VarName + "] is of type [" + _VarType.ToString() + "] but it doesn't have dfTextbox!");
        }
        else{
          ctlTextbox.Text = _VarValue;
        }
      }
  }

  protected void SetToCfg()
  {
    if (!IsLegit())
      return;
    
    _VarValue = Globals.sCfg.GetStr(_VarName, _VarDefaultValue);
    
    if (_VarType == EType.Bool){
      dfCheckbox ctlCheckbox = gameObject.GetComponent<dfCheckbox>();
      if (ctlCheckbox == null){
        Log.Error("KarGuiConfigControl for Var [" + _VarName + "] is of type [" + _VarType.ToString() + "] but it doesn't have dfCheckbox!");
      }
      else{
        Globals.sCfg.SetBool(_VarName, ctlCheckbox.IsChecked);
      }
    }
    else if (_VarType == EType.Int || _VarType == EType.Float){
      
      dfSlider ctlSlider = gameObject.GetComponent<dfSlider>();
      if (ctlSlider == null){
        Log.Error("KarGuiConfigControl for Var [" + _VarName + "] is of type [" + _VarType.ToString() + "] but it doesn't have dfSlider!");
      }
      else{
        // Inverse of the load remap: a slider range of 0..1 at 0.5 with a var range of 10..20
        // gives p 0.5 and v 15.
        float p = (ctlSlider.Value - ctlSlider.MinValue) / (ctlSlider.MaxValue - ctlSlider.MinValue);
        float v = _VarMin + (p * (_VarMax - _VarMin));
        
        if (_VarType == EType.Float){
          Globals.sCfg.SetFloat(_VarName, v);
        }
        else{
          // Int variables are truncated, so v 17.9 is stored as 17.
          Globals.sCfg.SetInt(_VarName, (int)v);
        }
        
        UpdateValueLabel(v, p);
      }
      
    }
    else if (_VarType == EType.String){
      dfTextbox ctlTextbox = gameObject.GetComponent<dfTextbox>();
      if (ctlTextbox == null){
        Log.Error("KarGuiConfigControl for Var [" + _VarName + "] is of type [" + _VarType.ToString() + "] but it doesn't have dfTextbox!");
      }
      else{
        Globals.sCfg.SetStr(_VarName, ctlTextbox.Text);
      }
    }

    // Sent after every change, including bool and string ones; DontRequireReceiver keeps objects
    // without a KConfigChanged handler from raising an error.
    Unity.BroadcastAll("KConfigChanged", _VarName, SendMessageOptions.DontRequireReceiver);
  }
}

} //--
