// Stand-in for the game engine (outside code): events, input event data, the Range value, and the
// networking namespace that some scripts import.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>
	/// Listeners are called in the order added, over a copy, so a listener may change the list.
	/// </summary>
	public abstract class UnityEventBase {
		internal List<Delegate> m_Calls = new List<Delegate>();

		public void RemoveAllListeners() {
			m_Calls.Clear();
		}
	}

	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) {
			m_Calls.Add(call);
		}

		public void RemoveListener(UnityAction call) {
			m_Calls.Remove(call);
		}

		public void Invoke() {
			foreach (UnityAction call in m_Calls.ToArray()) {
				call();
			}
		}
	}

	public abstract class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) {
			m_Calls.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call) {
			m_Calls.Remove(call);
		}

		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> call in m_Calls.ToArray()) {
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.EventSystems {
	public class PointerEventData {
	}

	public class AxisEventData {
	}
}

namespace UnityEngine.SocialPlatforms {
	public struct Range {
		public int from;
		public int count;

		public Range(int fromValue, int valueCount) {
			from = fromValue;
			count = valueCount;
		}
	}
}

namespace UnityEngine.Networking {
	/// <summary>
	/// Nothing in this namespace is called; this type only keeps the namespace that scripts import.
	/// </summary>
	internal static class NamespaceHolder {
	}
}
