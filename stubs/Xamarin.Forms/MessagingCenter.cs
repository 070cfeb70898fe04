// Stand-in for Xamarin.Forms.MessagingCenter: delivers by message name, sender type (and argument type) and optional source;
// subscribers are held weakly, as Xamarin.Forms holds them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber;
            public WeakReference Target;
            public MethodInfo Method;
            public Delegate Strong;
            public object Source;

            public bool TryInvoke(object[] args)
            {
                if (!Subscriber.IsAlive)
                    return false;
                if (Strong != null)
                {
                    Strong.DynamicInvoke(args);
                    return true;
                }
                var target = Target.Target;
                if (target == null)
                    return false;
                Method.Invoke(target, args);
                return true;
            }
        }

        static readonly Dictionary<Tuple<string, Type, Type>, List<Subscription>> subscriptions = new Dictionary<Tuple<string, Type, Type>, List<Subscription>>();

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            Deliver(message, typeof(TSender), null, sender, new object[] { sender });
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            Deliver(message, typeof(TSender), typeof(TArgs), sender, new object[] { sender, args });
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), null, callback, source);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), typeof(TArgs), callback, source);
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), null);
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));
        }

        static void Add(object subscriber, string message, Type senderType, Type argsType, Delegate callback, object source)
        {
            // Only a null subscriber is checked in this stub; a null callback fails below at
            // callback.Target with NullReferenceException, where Xamarin.Forms throws
            // ArgumentNullException for it.
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            var subscription = new Subscription { Subscriber = new WeakReference(subscriber), Source = source };
            if (callback.Target == subscriber)
            {
                subscription.Target = new WeakReference(callback.Target);
                subscription.Method = callback.GetMethodInfo();
            }
            else
            {
                subscription.Strong = callback;
            }
            lock (subscriptions)
            {
                var key = Tuple.Create(message, senderType, argsType);
                if (!subscriptions.TryGetValue(key, out var list))
                    subscriptions[key] = list = new List<Subscription>();
                list.Add(subscription);
            }
        }

        static void Remove(object subscriber, string message, Type senderType, Type argsType)
        {
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue(Tuple.Create(message, senderType, argsType), out var list))
                    list.RemoveAll(s => !s.Subscriber.IsAlive || s.Subscriber.Target == subscriber);
            }
        }

        // For the host: forgets every subscriber, as when the app's process ends.
        public static void ClearSubscribers()
        {
            lock (subscriptions)
                subscriptions.Clear();
        }

        static void Deliver(string message, Type senderType, Type argsType, object sender, object[] args)
        {
            List<Subscription> list;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(Tuple.Create(message, senderType, argsType), out list))
                    return;
                list = list.ToList();
            }
            foreach (var subscription in list)
            {
                if (subscription.Source != null && !ReferenceEquals(subscription.Source, sender))
                    continue;
                try
                {
                    if (!subscription.TryInvoke(args))
                        lock (subscriptions)
                            subscriptions[Tuple.Create(message, senderType, argsType)].Remove(subscription);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
