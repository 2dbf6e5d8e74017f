/*
 * Lets any object subscribe to, send and unsubscribe from app events named by the Events enum,
 * carried by MessagingCenter under the enum value's name. Unsubscribers remembers, per subscriber
 * and event, how to undo each subscription, because undoing it needs the argument type and
 * Unsubscribe does not receive one.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace JalviVo.Helpers
{
    /// <summary>
    /// App-wide Events over MessagingCenter: a subscriber receives what any sender sends under the
    /// same event with the same argument type.
    /// </summary>
    public static class EventsExtensions
    {
        private static readonly Dictionary<(object Subscriber, Events Message), Action> Unsubscribers =
            new Dictionary<(object, Events), Action>();

        public static void Subscribe<TArgs>(this object subscriber, Events message, Action<TArgs> callback)
        {
            MessagingCenter.Subscribe<object, TArgs>(subscriber, message.ToString(), (sender, args) => callback(args));
            lock (Unsubscribers)
            {
                // A later Subscribe for the same subscriber and event replaces the stored action
                // with one for its own argument type.
                Unsubscribers[(subscriber, message)] = () => MessagingCenter.Unsubscribe<object, TArgs>(subscriber, message.ToString());
            }
        }

        public static void Unsubscribe(this object subscriber, Events message)
        {
            Action unsubscribe;
            lock (Unsubscribers)
            {
                if (!Unsubscribers.TryGetValue((subscriber, message), out unsubscribe))
                {
                    return;
                }

                Unsubscribers.Remove((subscriber, message));
            }

            unsubscribe();
        }

        public static void Send<TArgs>(this object sender, Events message, TArgs args)
        {
            // The sender is typed object here, so the message goes out with object as sender type
            // and matches the object-typed subscriptions above.
            MessagingCenter.Send(sender, message.ToString(), args);
        }
    }
}
