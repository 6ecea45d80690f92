/*
 * Builds vehicles from Resources prefabs and attaches controllers to them. Create loads a vehicle
 * prefab by type name, falling back to the default, and instantiates it at the given pose with
 * player and colour indices set. It then parents a separately loaded visuals prefab chosen by the
 * player's stored style. The per-player style table is shared static state, so SetStyle changes
 * what every later Create or CreateGhost for that player loads. The Add methods attach human, AI
 * or ghost components and set frustum culling on the visuals.
 */
using System;
using UnityEngine;

public class VehicleFactory
{
    public enum Type : int
    {
        NotSet = 0,
        Default = 1,
        Heavy = 2,
        Sport = 3,
    }

    /// <summary>
    /// One style per player, indexing c_visualsPrefabPaths. There are eight slots, so player
    /// indices 0 to 7 are valid, and each player starts with the style equal to its index.
    /// </summary>
    private static int[] s_vehicleStyles = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };

    public static string[] c_visualsPrefabPaths = new string[]
    {
        "Prefabs/VehicleVisualsA",
        "Prefabs/VehicleVisualsB",
        "Prefabs/VehicleVisualsC",
        "Prefabs/VehicleVisualsD",
        "Prefabs/VehicleVisualsE",
        "Prefabs/VehicleVisualsF",
        "Prefabs/VehicleVisualsG",
        "Prefabs/VehicleVisualsH",
        "Prefabs/VehicleVisualsI"
    };

    public static int GetStyle(int _playerIndex)
    {
        return s_vehicleStyles[_playerIndex];
    }

    public static void SetStyle(int _playerIndex, int _style)
    {
        // No range check: _style must be below NumStyles, or GetVisualsPrefabPath throws later.
        s_vehicleStyles[_playerIndex] = _style;
    }

    public static int NumStyles
    {
        get
        {
            // Nine paths give nine styles, one more than there are player slots, so style 8 is
            // reached only through SetStyle.
            return c_visualsPrefabPaths.Length;
        }
    }

    public static Vehicle Create(Type type, int _playerIndex, int _colourIndex, Vector3 position, Quaternion rotation)
    {
        if (type == Type.NotSet)
        {
            // NotSet falls back to Default, and the enum member's name becomes the resource name,
            // so Heavy loads Prefabs/Vehicles/Heavy.
            type = Type.Default;
        }

        return Create(type.ToString(), _playerIndex, _colourIndex, position, rotation);
    }

    public static string GetVisualsPrefabPath(int _playerIndex)
    {
        return c_visualsPrefabPaths[s_vehicleStyles[_playerIndex]];
    }

    public static Vehicle Create(string type, int _playerIndex, int _colourIndex, Vector3 position, Quaternion rotation)
    {
        GameObject vehicleGO = Resources.Load("Prefabs/Vehicles/" + type) as GameObject;

        // An unknown type name is logged and replaced by the default prefab. Whichever prefab
        // loads must carry a PhysicsVehicle, which is read straight after instantiation.
        if (vehicleGO == null)
        {
            Debug.LogError("No such vehicle type '" + type + "'");
            vehicleGO = Resources.Load("Prefabs/Vehicles/Default") as GameObject;
        }

        GameObject newVehicleGO = UnityEngine.Object.Instantiate(vehicleGO, position, rotation) as GameObject;
        PhysicsVehicle vehicle = newVehicleGO.GetComponent<PhysicsVehicle>();

        vehicle.PlayerIndex = _playerIndex;
        vehicle.ColourIndex = _colourIndex;

        var visualsResource = Resources.Load(GetVisualsPrefabPath(_playerIndex)) as GameObject;
        GameObject visualsGO = UnityEngine.Object.Instantiate(visualsResource) as GameObject;
        // The visuals sit at the vehicle's origin with no local rotation, so they follow the
        // vehicle body exactly.
        visualsGO.transform.parent = vehicle.transform;
        visualsGO.transform.localPosition = Vector3.zero;
        visualsGO.transform.localRotation = Quaternion.identity;

        vehicle.SetVisualsGO(visualsGO);

        return vehicle;
    }

    public static GhostVehicle CreateGhost(int _playerIndex, int _colourIndex, Vector3 _position, Quaternion _rotation)
    {
        GameObject vehicleGO = Resources.Load("Prefabs/Vehicles/Ghost") as GameObject;

        if (vehicleGO == null)
        {
            Debug.LogError("No Ghost prefab");
            // Unlike Create, a missing ghost prefab is not replaced; the caller gets null.
            return null;
        }

        GameObject newVehicleGO = UnityEngine.Object.Instantiate(vehicleGO, _position, _rotation) as GameObject;
        GhostVehicle vehicle = newVehicleGO.GetComponent<GhostVehicle>();

        vehicle.PlayerIndex = _playerIndex;
        vehicle.ColourIndex = _colourIndex;

        var visualsResource = Resources.Load(GetVisualsPrefabPath( _playerIndex )) as GameObject;
        GameObject visualsGO = UnityEngine.Object.Instantiate(visualsResource) as GameObject;
        visualsGO.transform.parent = vehicle.transform;
        visualsGO.transform.localPosition = Vector3.zero;
        visualsGO.transform.localRotation = Quaternion.identity;

        return vehicle;
    }

    public static void AddHumanController(Vehicle vehicle, TouchRegion touchRegion, int _controllerID)
    {
        PersistentState ps = PersistentState.Get();
        if (ps != null && ps.m_aiControlHumans)
        {
            AddAIController(vehicle, ps.aiDifficulty, false);
        }
        else
        {
            VehicleController humanController = vehicle.gameObject.AddComponent<VehicleController>();
            humanController.buttonName = "Grapple";
            humanController.controllerID = _controllerID;
            humanController.touch = touchRegion;
        }

        // Runs after either branch, so a human slot driven by AI still ends with culling off even
        // though AddAIController turned it on; it needs the visuals set up by Create.
        vehicle.EnableFrustumCulling = false;
    }

    public static void AddAIController(Vehicle vehicle, AIDifficulty _difficulty, bool _noMistakes)
    {
        VehicleAIController aiController = vehicle.gameObject.AddComponent<VehicleAIController>();
        aiController.m_difficulty = _difficulty;
        aiController.DynamicDifficulty = true;
        aiController.NoMistakes = _noMistakes;

        vehicle.EnableFrustumCulling = true;
    }

    public static void AddGhostController(Vehicle vehicle)
    {
        vehicle.gameObject.AddComponent<GhostPlayer>();
    }

    public static void AddGhostRecorder(Vehicle vehicle)
    {
        vehicle.gameObject.AddComponent<GhostRecorder>();
    }
}
