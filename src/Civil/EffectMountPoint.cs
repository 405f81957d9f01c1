/*
 * Tags an object as a typed mount point and caches its own transform in Point during Awake, in the
 * editor as well.
 */
using UnityEngine;

namespace Civil
{
	[ExecuteInEditMode]
	[AddComponentMenu("Anim/MountPoint")]
	public class EffectMountPoint : MonoBehaviour
	{
		public MountPointType PointType;

		[HideInInspector]
		public Transform Point;

		void Awake()
		{
			Point = transform;
		}
	}
}
