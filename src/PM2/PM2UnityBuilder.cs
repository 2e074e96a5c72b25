/*
 * Holds a build path, executable name and scene list as Unity-serialized fields.
 */
using UnityEngine;


namespace PM2
{
public class PM2UnityBuilder : MonoBehaviour
{
	public string _BuildPath;
	public string _ExeName;
	public string[] _Scenes;
}
} // end namespace
