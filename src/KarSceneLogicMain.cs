/*
 * Declares the main gameplay scene-logic type, adding nothing to its base.
 */
using UnityEngine;

using KEngine;
using K;

public class KarSceneLogicMain : PM2.PM2SceneLogicMain
{
}
