/*
 * Holds an editable scale and offset for an attack target, on objects that also carry an
 * EffectMountPoint.
 */
using UnityEngine;

namespace Civil
{
	[RequireComponent(typeof(EffectMountPoint))]
	[AddComponentMenu("Anim/AttackTarget")]
	public class AttackTargetConfig : MonoBehaviour
	{
		public Vector3 targetScale = Vector3.one;
		public Vector3 targetOffset = Vector3.zero;
	}
}
