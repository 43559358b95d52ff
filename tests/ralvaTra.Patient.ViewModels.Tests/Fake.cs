/*
 * Builds a fake implementation of interface T from RealProxy: Instance is the transparent proxy,
 * and every call on it arrives in Invoke. Invoke records the method name, then runs the answer
 * registered under that name. Without an answer it returns a default value: for example 0 for int,
 * false for bool, and null for reference types and void.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// A service interface (IPatientData, IPatientClient, ...) answered by the given functions,
    /// by name; every other call returns the default value. Calls are recorded by name.
    /// </summary>
    internal class Fake<T> : RealProxy where T : class
    {
        /// <summary>
        /// Keyed only by method name, so all overloads of a method share one answer.
        /// </summary>
        public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
        public readonly List<string> Calls = new List<string>();

        public Fake() : base(typeof(T))
        {
        }

        public T Instance
        {
            get { return (T)GetTransparentProxy(); }
        }

        public Fake<T> Answer(string method, Func<object[], object> answer)
        {
            // A second answer for the same name replaces the first. Returning this lets calls
            // chain straight after the constructor.
            Answers[method] = answer;
            return this;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // Calls can arrive from several threads, so additions are locked; readers of Calls
            // should lock it too.
            lock (Calls)
                Calls.Add(call.MethodName);
            var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            Func<object[], object> answer;
            object result = Answers.TryGetValue(call.MethodName, out answer)
                ? answer(call.Args)
                : (returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null);
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
