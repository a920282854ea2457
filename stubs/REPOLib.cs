// Stand-in for REPOLib: the valuables, items and enemies that the host registers (registering takes the
// prefab out of the scene, as a prefab asset), their spawn calls (which instantiate the prefab), and the
// networked events. In this one-client room an event raised to the others reaches nobody; the host can
// hand a handler an event as another client would (Receive).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace REPOLib.Modules
{
    public class PrefabRef
    {
        public PrefabRef(GameObject prefab) { Prefab = prefab; }
        public GameObject Prefab { get; }
        public string PrefabName => Prefab.name;
    }

    public static class Valuables
    {
        private static readonly List<PrefabRef> Registered = new List<PrefabRef>();
        public static IReadOnlyList<PrefabRef> AllValuables => Registered;

        public static PrefabRef RegisterValuable(GameObject prefab)
        {
            prefab.MakeAsset();
            var prefabRef = new PrefabRef(prefab);
            Registered.Add(prefabRef);
            return prefabRef;
        }

        public static GameObject SpawnValuable(PrefabRef prefabRef, Vector3 position, Quaternion rotation) =>
            UnityEngine.Object.Instantiate(prefabRef.Prefab, position, rotation);
    }

    public static class Items
    {
        private static readonly List<Item> Registered = new List<Item>();
        public static IReadOnlyList<Item> AllItems => Registered;

        public static void RegisterItem(Item item)
        {
            item.prefab.Prefab.MakeAsset();
            Registered.Add(item);
        }

        public static GameObject SpawnItem(Item item, Vector3 position, Quaternion rotation) =>
            UnityEngine.Object.Instantiate(item.prefab.Prefab, position, rotation);
    }

    public static class Enemies
    {
        private static readonly List<EnemySetup> Registered = new List<EnemySetup>();
        public static IReadOnlyList<EnemySetup> AllEnemies => Registered;

        public static void RegisterEnemy(EnemySetup enemySetup)
        {
            foreach (PrefabRef p in enemySetup.spawnObjects) p.Prefab.MakeAsset();
            Registered.Add(enemySetup);
        }

        public static List<EnemyParent> SpawnEnemy(EnemySetup enemySetup, Vector3 position, Quaternion rotation, bool spawnDespawned) =>
            enemySetup.spawnObjects.Select(p => UnityEngine.Object.Instantiate(p.Prefab, position, rotation).GetComponent<EnemyParent>()).ToList();
    }

    public static class NetworkingEvents
    {
        public static readonly RaiseEventOptions RaiseOthers = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
    }

    public class NetworkedEvent
    {
        private readonly Action<EventData> _handler;

        public NetworkedEvent(string name, Action<EventData> eventAction)
        {
            Name = name;
            _handler = eventAction;
        }

        public string Name { get; }
        /// <summary>What was raised: there is no other client here to receive it.</summary>
        public List<object> Raised { get; } = new List<object>();

        public void RaiseEvent(object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions) => Raised.Add(eventContent);

        /// <summary>Hands the handler an event as if another client had raised it.</summary>
        public void Receive(object eventContent) => _handler(new EventData { CustomData = eventContent });
    }
}
