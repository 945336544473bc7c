// Stand-in for the Unity engine: UnityEngine.Events, events with runtime listeners and persistent (inspector) listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    /// <summary>
    /// UnityEvent and UnityEvent&lt;T0&gt; take two kinds of listener. Persistent calls name a
    /// target and a method; their mode picks the argument, and the method is found by reflection
    /// when the event fires. Runtime delegates are called directly.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Unity's UnityEventCallState also has EditorAndRuntime; this stub has only Off and
    /// RuntimeOnly, and any value but Off runs the call.
    /// </summary>
    public enum UnityEventCallState { Off, RuntimeOnly }
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    /// <summary>A listener set in the inspector: a method by name on a target, with a fixed argument or the event's own.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public PersistentListenerMode m_Mode;
        public UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;
        public Object m_ObjectArgument;
        public int m_IntArgument;
        public float m_FloatArgument;
        public string m_StringArgument;
        public bool m_BoolArgument;

        internal void Invoke(object[] eventArgs)
        {
            if (m_CallState == UnityEventCallState.Off || !m_Target) return;
            object[] args;
            switch (m_Mode)
            {
                case PersistentListenerMode.EventDefined: args = eventArgs; break;
                case PersistentListenerMode.Object: args = new object[] { m_ObjectArgument }; break;
                case PersistentListenerMode.Int: args = new object[] { m_IntArgument }; break;
                case PersistentListenerMode.Float: args = new object[] { m_FloatArgument }; break;
                case PersistentListenerMode.String: args = new object[] { m_StringArgument }; break;
                case PersistentListenerMode.Bool: args = new object[] { m_BoolArgument }; break;
                default: args = new object[0]; break;
            }
            MethodInfo m = m_Target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == m_MethodName && x.GetParameters().Length == args.Length
                    && x.GetParameters().Zip(args, (p, a) => a == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(a)).All(ok => ok));
            if (m == null) { Debug.LogError("Method " + m_MethodName + " not found on " + m_Target); return; }
            try { m.Invoke(m_Target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        readonly List<Delegate> _calls = new List<Delegate>();

        public void SetPersistentListenerState(int index, UnityEventCallState state) => m_PersistentCalls[index].m_CallState = state;

        /// <summary>
        /// For the host: a listener as the inspector would store it. With no argument the method receives the
        /// event's own arguments if it takes them, else none; with one it receives that fixed argument.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            var call = new PersistentCall { m_Target = target, m_MethodName = methodName };
            switch (argument)
            {
                case null:
                    bool takesArgs = Arity > 0 && target.GetType().GetMethods().Any(m => m.Name == methodName && m.GetParameters().Length == Arity);
                    call.m_Mode = takesArgs ? PersistentListenerMode.EventDefined : PersistentListenerMode.Void;
                    break;
                case Object o: call.m_Mode = PersistentListenerMode.Object; call.m_ObjectArgument = o; break;
                case int i: call.m_Mode = PersistentListenerMode.Int; call.m_IntArgument = i; break;
                case float f: call.m_Mode = PersistentListenerMode.Float; call.m_FloatArgument = f; break;
                case string s: call.m_Mode = PersistentListenerMode.String; call.m_StringArgument = s; break;
                case bool b: call.m_Mode = PersistentListenerMode.Bool; call.m_BoolArgument = b; break;
                default: throw new ArgumentException("Unsupported argument type " + argument.GetType());
            }
            m_PersistentCalls.Add(call);
        }

        internal virtual int Arity => 0;
        internal void Add(Delegate d) => _calls.Add(d);

        /// <summary>Persistent listeners run first, then the runtime ones; an exception goes to the caller.</summary>
        protected List<T> Listeners<T>(object[] args)
        {
            foreach (PersistentCall p in m_PersistentCalls.ToList()) p.Invoke(args);
            return _calls.OfType<T>().ToList();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() { foreach (UnityAction a in Listeners<UnityAction>(new object[0])) a(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        internal override int Arity => 1;
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Listeners<UnityAction<T0>>(new object[] { arg0 })) a(arg0); }
    }
}
