/*
 * Each update, picks a sky material and cloud tint from main-plot quest progress, or keeps the
 * configured default when dynamic change is off. RenderSettings.skybox and the cloud materials are
 * touched only when the chosen type differs from the last one applied.
 */
using UnityEngine;
using PM2;

namespace Teldelin {
public class KarSkyboxController : PM2EntityBehavior {
	
	public enum ESkyboxType
	{
		Unset = 0,
		Day,
		Dusk,
		Night
	}
	
	public ESkyboxType _DefaultSkyboxType;
	/// <summary>
	/// Starts as Unset, so the first update applies a type. The exception is a default of Unset
	/// with dynamic change off, where nothing is ever applied.
	/// </summary>
	protected ESkyboxType _CurrentSkyboxType = ESkyboxType.Unset;
	
	public Material _DaySkyMaterial;
	public Material _DusSkykMaterial;
	public Material _NightSkyMaterial;
	
	public bool _ChangeDynamically = true;
	
	public Color _DayCloudTint = Color.white;
	public Color _DuskCloudTint = Color.white;
	public Color _NightCloudTint = Color.white;
	
	public Material[] _CloudMaterials;
	
	protected override void EntityUpdate ()
	{
		base.EntityUpdate ();
		
		// get current state of the level
		ESkyboxType lToDisplay = _DefaultSkyboxType;
		if( _ChangeDynamically ){
			
			lToDisplay = ESkyboxType.Day;
			
			// checking if dusk quest should be enabled
			if( PM2SceneLogicMain.Get().GetQuestManager().IsQuestStageCompletedOrFailed( "MainPlot", "10_30_ExploreCrewDeck" ))
			{
				lToDisplay = ESkyboxType.Dusk;
			}
			
			// Checked after the dusk test, so night wins when both stages are done. The scene
			// decka_fin forces night regardless of quest state.
			if( PM2SceneLogicMain.Get().GetQuestManager().IsQuestStageCompletedOrFailed( "MainPlot", "20_50_TheMeeting" ) || (PM2GameController.Get().GetCurrentSceneName().ToLower() == "decka_fin") )
			{
				lToDisplay = ESkyboxType.Night;
			}
		}
		
		if( lToDisplay != _CurrentSkyboxType ){
			
			// apply global shaders
			_CurrentSkyboxType = lToDisplay;
			Color lNewColor = _DayCloudTint;
			switch( lToDisplay )
			{
				case ESkyboxType.Day:
					if( _DaySkyMaterial ) RenderSettings.skybox = _DaySkyMaterial;
					lNewColor = _DayCloudTint;
				break;
				
				case ESkyboxType.Dusk:
					if( _DusSkykMaterial ) RenderSettings.skybox = _DusSkykMaterial;
					lNewColor = _DuskCloudTint;
				break;
				
				case ESkyboxType.Night:
					if( _NightSkyMaterial ) RenderSettings.skybox = _NightSkyMaterial;
					lNewColor = _NightCloudTint;
				break;
			}
			
			// adjust cloud tint
			foreach( Material cloudMat in _CloudMaterials ){
				
				cloudMat.SetColor( "Tint", lNewColor );
				cloudMat.color = lNewColor;	
			}
		}
	}

}

}
