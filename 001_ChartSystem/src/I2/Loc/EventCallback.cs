/*
 * In play mode, sends the named message with the sender to the target's GameObject; nothing
 * happens if the target is null, the name is empty, or no component has that method.
 */
using UnityEngine;
using System;

namespace I2.Loc
{
	[Serializable]
	public class EventCallback
	{
		public MonoBehaviour Target;
		public string MethodName = string.Empty;

		public void Execute(UnityEngine.Object Sender=null)
		{
			if (HasCallback () && Application.isPlaying)
                Target.gameObject.SendMessage(MethodName, Sender, SendMessageOptions.DontRequireReceiver);
		}
		public bool HasCallback()
		{
			return Target != null && !string.IsNullOrEmpty(MethodName);
		}
	}
}
