/*
 * Stand-in for the Fabric audio middleware's event manager (not available here): PostEvent prints
 * each sound event with the name of the object it was posted on and keeps it in posted. No sound
 * is played.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
    public class EventManager
    {
        public static EventManager Instance { get; } = new EventManager();

        /// <summary>Every event posted, as "event on object".</summary>
        public readonly List<string> posted = new List<string>();

        public bool PostEvent(string eventName, GameObject parentGameObject)
        {
            string e = eventName + " on " + parentGameObject.name;
            posted.Add(e);
            Console.WriteLine("sound: " + e);
            return true;
        }
    }
}
