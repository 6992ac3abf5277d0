/*
 * Keeps on-screen messages, each with the seconds it has left, and removes them when that time
 * runs out or when the count goes over a configured cap. Simulate must be called with the elapsed
 * time for the countdown to advance.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class MessageSystem
    {
        protected Transform messagesParent;

        /// <summary>
        /// The value is the remaining display time in seconds.
        /// </summary>
        protected Dictionary<MessageSlabScript, float> messageObjects;
        protected int maxMessages;
        protected float defaultDisplayTime;

        public MessageSystem(Transform messagesParent)
        {
            this.messagesParent = messagesParent;
            this.messageObjects = new Dictionary<MessageSlabScript, float>();
            this.maxMessages = GameConfig.Config.GetValue<int>("display.error-messages.max-messages");
            this.defaultDisplayTime = GameConfig.Config.GetValue<float>("display.error-messages.display-time");
        }

        public void ShowMessage(string message, Color color, float displayTime = 0)
        {
            // A time of zero or less means the configured default.
            if (displayTime <= 0)
            {
                displayTime = defaultDisplayTime;
            }
            var messageObj = Utils.InstantiateChild(ResourceLoader<MessageSlabScript>.GetResource("Prefabs/UI/MessagePrefab"), this.messagesParent);
            messageObj.Initialize(message, color);
            this.messageObjects[messageObj] = displayTime;
            // Past the cap, the message with the least time left is removed, and that can be the
            // new one. With times 1.5, 2 and 4 at a cap of 3, adding one with 5 removes the 1.5
            // message.
            if(this.messageObjects.Count > maxMessages)
            {
                var toRemove = this.messageObjects.OrderBy(x => x.Value).First().Key;
                UnityEngine.Object.Destroy(toRemove.gameObject);
                this.messageObjects.Remove(toRemove);
            }
        }

        public void Simulate(float unscaledTime)
        {
            // Loops over a copy of the keys so entries can be removed inside the loop. A message
            // is removed once its time drops below zero.
            foreach(var obj in this.messageObjects.Keys.ToList())
            {
                this.messageObjects[obj] -= unscaledTime;
                if(this.messageObjects[obj] < 0)
                {
                    UnityEngine.Object.Destroy(obj.gameObject);
                    this.messageObjects.Remove(obj);
                }
            }
        }
    }
}
