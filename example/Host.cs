/*
 * Builds the game's scenes in code on two devices, alice with the main menu and the online
 * controllers and bob with the online controllers only, then drives both from text commands. Each
 * build step, reflective call and state read runs inside Device.Run, so Unity's statics answer for
 * the right device. Execute turns a command into one of four actions: frames, a key press, text in
 * an InputField, or a call of a public method on a component found by its type name. Report then
 * gathers each device's log and a snapshot of objects, prefs, network state and public members. It
 * prints only what differs from the snapshot kept in _shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for the game's scripts: builds in code what the scenes would hold (blank
/// placeholders for art) on two devices, runs their frames, and carries out the taps, keys and
/// typing that a command line asks for. After each command it tells what was logged and changed.
/// </summary>
public class Host
{
    /// <summary>
    /// Both devices get the online controllers, but only alice also gets the menu scene.
    /// </summary>
    public readonly Device Alice = new Device("alice");
    public readonly Device Bob = new Device("bob");

    /// <summary>
    /// Snapshot from the previous Report, keyed as "device object Component.member" and similar;
    /// null until the constructor's Report.
    /// </summary>
    private Dictionary<string, string> _shown;

    public Host()
    {
        // Clearing the shared cloud first keeps these devices from joining rooms left by an
        // earlier Host.
        Device.NewWorld();
        // Each build runs inside Run, so Device.Current is the device the objects are meant for
        // while they are made.
        Alice.Run(BuildMenu);
        Alice.Run(() => BuildOnline(1, 2));
        // Bob's save holds truck 3 with wheel 0 and alice's holds truck 1 with wheel 2, within the
        // four trucks and three wheels of alice's shop.
        Bob.Run(() => BuildOnline(3, 0));
        // One frame lets every live behaviour of both devices run Start before any command.
        Frames(1);
        // This Report only records the baseline and clears the startup logs, and its text is
        // dropped, so later reports show changes alone.
        Report();
    }

    /// <summary>The main menu scene: the sliding levels, bars, panels, back keys and managers.</summary>
    private static void BuildMenu()
    {
        UIController ui = Make("MenuController").AddComponent<UIController>();
        ui.MenuName = Add<Text>("MenuName");
        ui.MainMenu = Make("MainMenu").GetComponent<RectTransform>();
        ui.SecondMenu = Add<ScrollRect>("SecondScrollRect").GetComponent<RectTransform>();
        // The second and third levels begin 125 and 250 units to the right of the main menu.
        ui.SecondMenu.localPosition = new Vector3(125, 0, 0);
        ui.ThirdMenu = Add<ScrollRect>("ThirdScrollRect").GetComponent<RectTransform>();
        ui.ThirdMenu.localPosition = new Vector3(250, 0, 0);
        ui.bottomRect = Add<ScrollRect>("BottomRect").gameObject;
        ui.AllContainers = Hidden("ShopContainer", "GarageController");
        ui.AllThirdContainers = Hidden("TruckContainer", "WheelContainer");
        ui.AllBottomBars = Hidden("TruckBar", "UpgradeBar");
        ui.AllServicesItems = Hidden("Wash", "Repair");
        ui.AllGarageItems = Hidden("SUSPENSION", "ENGINE RPM", "FINAL DRIVE", "SHIFT", "SHIFT UP RPM");
        ui.AllUpgradeButtons = Hidden("EngineUpgrades", "TyreUpgrades");
        ui.AllTruckPanels = Hidden("TruckPanel");
        // TruckPanel is the same object as the only entry of AllTruckPanels, not a second panel.
        ui.TruckPanel = ui.AllTruckPanels[0];
        ui.InfoPanel = Hidden("InfoPanel")[0];
        ui.InfoPanel.AddComponent<Animator>();
        ui.ShopItem = Hidden("ShopItem")[0];
        ui.ServicesPanel = Hidden("ServicesPanel")[0];
        ui.GaragePanel = Hidden("GaragePanel")[0];
        ui.PointsPanel = Hidden("PointsPanel")[0];
        ui.TruckInfoPanel = Hidden("TruckInfoPanel")[0];
        ui.WheelInfoPanel = Hidden("WheelInfoPanel")[0];
        ui.RaceInfoPanel = Hidden("RaceInfoPanel")[0];
        ui.DailyBonusInfoPanel = Hidden("DailyBonusInfoPanel")[0];
        ui.MileStonePanel = Hidden("MileStonePanel")[0];
        ui.CareerInfoPanel = Hidden("CareerInfoPanel")[0];
        ui.CareerPanel = Hidden("CareerPanel")[0];
        ui.OnlineRacePanel = Hidden("OnlineRacePanel")[0];
        ui.MainMenuCanvas = Make("MainMenuCanvas");
        ui.AISliderSpeedtext = Add<Text>("AISpeedText");
        ui.TorqueSpeedtext = Add<Text>("TorqueSpeedText");
        ui.RaceEnteredText = Add<Text>("RaceEnteredText");
        ui.RaceWonText = Add<Text>("RaceWonText");
        ui.GarageColorPanels = new[] { Add<Image>("GarageTop").gameObject, Add<Image>("GarageBottom").gameObject };
        Add<Slider>("AISpeedSlider");
        Add<Slider>("TorqueSlider");
        Hidden("TapjoyButton", "TruckIAPButton");

        // Each back key sits on the level it steps back from, so it is live only while that level shows.
        ui.AndroidBackButtons = new[]
        {
            BackKey("BackMain", null, null),
            BackKey("BackShop", ui.AllContainers[0], () => ui.BackTransform(ui.SecondMenu)),
            BackKey("BackGarage", ui.AllContainers[1], () => ui.BackTransform(ui.SecondMenu)),
            BackKey("BackTruck", ui.TruckPanel, () => ui.SecondBackTransform(ui.ThirdMenu))
        };
        // Only the main menu's key is flagged isMainMenu; it has no parent level and no click
        // listener.
        ui.AndroidBackButtons[0].GetComponent<AndroidBackButton>().isMainMenu = true;

        Message message = Make("MessageController").AddComponent<Message>();
        message.MessageBox = Hidden("MessageBox")[0];
        message.MessageText = Add<Text>("MessageText");
        // Parented under MessageBox, the text and the buttons drop out of the active hierarchy
        // whenever the box is hidden.
        message.MessageText.transform.parent = message.MessageBox.transform;
        message.YesNoButtons = Make("YesNoButtons");
        message.YesNoButtons.transform.parent = message.MessageBox.transform;

        SoundManager sound = Make("SoundManager").AddComponent<SoundManager>();
        sound.FxSource = sound.gameObject.AddComponent<AudioSource>();
        sound._buttonClick = new AudioClip { name = "ButtonClick" };

        TruckShop shop = Make("TruckShopController").AddComponent<TruckShop>();
        shop.PartName = Add<Text>("PartName");
        // Trucks and Wheels are indexed by the saved _truckId and _wheelId, so alice's truck 1 and
        // wheel 2 light Truck1 and Wheel2.
        shop.Trucks = Hidden("Truck0", "Truck1", "Truck2", "Truck3");
        shop.Wheels = Hidden("Wheel0", "Wheel1", "Wheel2");

        MenuCameraPositions cameras = Make("MenuCameraPositions").AddComponent<MenuCameraPositions>();
        cameras.MenuCamera = Make("MenuCamera").transform;
        // ChangePosition accepts index 0 or 1 here; another index throws, and Call logs the error.
        cameras.Positions = new[] { new Vector3(0, 2, -10), new Vector3(3, 1, -4) };

        Make("CareerManager").AddComponent<CareerManager>().CareerMaps = Hidden("CareerMap0", "CareerMap1", "CareerMap2");
        Make("RaceInventory").AddComponent<RaceInventory>();
        Add<EventSystem>("EventSystem");
    }

    /// <summary>What both online controllers reach: the player's save, name, race scene and loading bar.</summary>
    private static void BuildOnline(int truck, int wheel)
    {
        DataController data = Make("DataController").AddComponent<DataController>();
        // Exactly one entry is selected, and TruckShop takes the first selected entry.
        data.Truck_data._data.Add(new TruckInventory { _truckId = truck, _wheelId = wheel, _isselected = true });
        GameManager game = Make("GameManager").AddComponent<GameManager>();
        game.PlayerNameInput = Add<InputField>("PlayerNameInput");
        game.Victory = Hidden("Victory")[0];
        Make("GamePlayController").AddComponent<GamePlayController>().CountDown = Hidden("CountDown")[0];
        Make("LoadingBarController").AddComponent<LoadingBar>().MainObject = Hidden("LoadingBar")[0];
        Make("NetworkController").AddComponent<NetworkController>();
        Make("PhotonController").AddComponent<PhotonController>();
    }

    private static GameObject Make(string name)
    {
        return new GameObject(name);
    }

    private static T Add<T>(string name) where T : Component
    {
        return Make(name).AddComponent<T>();
    }

    private static GameObject[] Hidden(params string[] names)
    {
        // The objects keep the order of the names, so callers index the result by position, as
        // with [0] for a single name.
        GameObject[] objects = names.Select(Make).ToArray();
        foreach (GameObject obj in objects)
        {
            obj.SetActive(false);
        }
        return objects;
    }

    private static GameObject BackKey(string name, GameObject level, Action back)
    {
        AndroidBackButton key = Add<AndroidBackButton>(name);
        if (level != null)
        {
            key.transform.parent = level.transform;
            // Clicking a nested key runs its back action on the UIController.
            key.GetComponent<Button>().onClick.AddListener(() => back());
        }
        return key.gameObject;
    }

    /// <summary>
    /// Each round steps alice, then bob. Work that alice posts to bob during her frame is handled
    /// in bob's frame of the same round, while bob's posts to alice wait for the next round.
    /// </summary>
    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Alice.Frame();
            Bob.Frame();
        }
    }

    /// <summary>
    /// "frames N", "DEVICE key KEY", "DEVICE type OBJECT TEXT" or "DEVICE Component.Method [argument]",
    /// where the argument is a scene object's name, a number or text.
    /// </summary>
    public string Execute(string line)
    {
        // Splitting into at most three parts keeps text after the second space whole: "alice type
        // PlayerNameInput Big Rig" gives alice, type and "PlayerNameInput Big Rig".
        string[] words = line.Trim().Split(' ', 3);
        Device device = new[] { Alice, Bob }.FirstOrDefault(d => d.Name == words[0]);
        // "frames" is tested before the device lookup result, since it names no device.
        if (words[0] == "frames" && words.Length == 2)
        {
            Frames(int.Parse(words[1]));
        }
        else if (device == null || words.Length < 2)
        {
            return "unknown command: " + line + "\n";
        }
        else if (words[1] == "key" && words.Length == 3)
        {
            // KeyCode is parsed by name, such as Escape. One frame follows so scripts see the key,
            // and the device clears it at that frame's end.
            device.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[2]));
            Frames(1);
        }
        else if (words[1] == "type" && words.Length == 3)
        {
            // "PlayerNameInput Big Rig" splits into the object name and "Big Rig"; with no text
            // the field is set empty, and no frame runs.
            string[] typed = words[2].Split(' ', 2);
            device.Find(typed[0]).GetComponent<InputField>().text = typed.Length > 1 ? typed[1] : "";
        }
        else
        {
            // With no third word the argument is null, which selects a method with no parameters.
            device.Run(() => Call(device, words[1], words.Length == 3 ? words[2] : null));
        }
        return Report();
    }

    private static void Call(Device device, string call, string argument)
    {
        // "Message.Yes" gives two names; a call with no dot, or with more than one, finds no
        // method.
        string[] names = call.Split('.');
        // Searches every object of the device, inactive ones too, and takes the first component
        // whose simple type name matches.
        Component target = device.Objects.SelectMany(o => o.GetComponents<Component>()).FirstOrDefault(c => c.GetType().Name == names[0]);
        // Public methods, inherited ones included, match by name and by a parameter count of 0 or
        // 1; among overloads with that count, the first one GetMethods returns wins.
        MethodInfo method = target == null || names.Length != 2 ? null : target.GetType().GetMethods()
            .FirstOrDefault(m => m.Name == names[1] && m.GetParameters().Length == (argument == null ? 0 : 1));
        if (method == null)
        {
            Debug.LogError("No such call: " + call);
            return;
        }
        try
        {
            // A conversion failure in Argument lands in the same catch and is logged, and the
            // method is then not called.
            object[] args = method.GetParameters().Select(p => Argument(device, p.ParameterType, argument)).ToArray();
            method.Invoke(target, args);
        }
        catch (Exception e)
        {
            // Invoke wraps an exception thrown by the script in TargetInvocationException, so the
            // inner one is logged with its own type and message.
            Exception cause = e is TargetInvocationException ? e.InnerException : e;
            Debug.LogError(cause.GetType().Name + ": " + cause.Message);
        }
    }

    private static object Argument(Device device, Type type, string text)
    {
        // A parameter typed as GameObject, or as any Component type, takes a scene object's name.
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
        {
            GameObject obj = device.Find(text);
            if (obj == null)
            {
                throw new ArgumentException("no object named " + text);
            }
            // For a Component type, the named object's component of that type is passed, or null
            // when it has none.
            return type == typeof(GameObject) ? (object)obj : obj.GetComponent(type);
        }
        // Other types are converted with the invariant culture, so "2.5" gives 2.5 for a float on
        // any locale.
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>The log lines of each device, then each value that changed since the last report.</summary>
    private string Report()
    {
        List<string> lines = new List<string>();
        Dictionary<string, string> state = new Dictionary<string, string>();
        foreach (Device device in new[] { Alice, Bob })
        {
            lines.AddRange(device.Log.Select(l => device.Name + " log: " + l));
            // Clearing after the copy means each log line is printed once.
            device.Log.Clear();
            // Read runs inside the device, so PhotonNetwork's statics give that device's client.
            device.Run(() => Read(device, state));
        }
        // Null only on the constructor's call, which just records the baseline.
        if (_shown != null)
        {
            // The union also lists keys that appeared or vanished, with "-" on the missing side; a
            // changed value prints like "bob photon: offline -> connected".
            foreach (string key in state.Keys.Union(_shown.Keys))
            {
                string was, now;
                _shown.TryGetValue(key, out was);
                state.TryGetValue(key, out now);
                if (was != now)
                {
                    lines.Add(string.Format("{0}: {1} -> {2}", key, was ?? "-", now ?? "-"));
                }
            }
        }
        _shown = state;
        return string.Concat(lines.Select(l => l + "\n"));
    }

    private static void Read(Device device, Dictionary<string, string> state)
    {
        string prefix = device.Name + " ";
        state[prefix + "scene"] = device.Scene.ToString();
        state[prefix + "quit"] = device.HasQuit.ToString();
        // Reads offline, connected, or in a room its player count against MaxPlayers, such as "in
        // room, 2 of 2".
        state[prefix + "photon"] = !PhotonNetwork.connected ? "offline" : !PhotonNetwork.inRoom ? "connected"
            : string.Format("in room, {0} of {1}", PhotonNetwork.room.PlayerCount, PhotonNetwork.room.MaxPlayers);
        foreach (KeyValuePair<string, object> pref in device.Prefs)
        {
            // Each saved pref becomes its own key, such as "alice prefs SoundPP".
            state[prefix + "prefs " + pref.Key] = pref.Value.ToString();
        }
        foreach (GameObject obj in device.Objects)
        {
            // activeSelf is the object's own flag, so a child of a hidden parent can still read
            // "on".
            state[prefix + obj.name] = obj.activeSelf ? "on" : "off";
            foreach (Component component in obj.GetComponents<Component>())
            {
                // Public instance fields and non-indexed properties are read, except
                // isActiveAndEnabled and values Show cannot render. Objects that share a name
                // write to the same keys, and the later one wins.
                foreach (MemberInfo member in component.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
                {
                    string shown = member.Name == "isActiveAndEnabled" ? null
                        : member is FieldInfo ? Show(((FieldInfo)member).GetValue(component))
                        : member is PropertyInfo && ((PropertyInfo)member).GetIndexParameters().Length == 0 ? Show(((PropertyInfo)member).GetValue(component))
                        : null;
                    if (shown != null)
                    {
                        // A key reads like "alice MessageText Text.text".
                        state[prefix + obj.name + " " + component.GetType().Name + "." + member.Name] = shown;
                    }
                }
            }
        }
    }

    /// <summary>Plain values as they are, scene objects by name, the game's saved data as JSON.</summary>
    private static string Show(object value)
    {
        if (value is GameObject || value is Component)
        {
            // A reference to a scene object prints its object's name, so a field holding the
            // MenuName Text reads "MenuName".
            return value is Component ? ((Component)value).gameObject.name : ((GameObject)value).name;
        }
        if (value is string || value is Vector3 || value is Color || (value != null && (value.GetType().IsPrimitive || value.GetType().IsEnum)))
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        // Only [Serializable] types from the game's assembly, such as DataController's TruckData,
        // become JSON; every other value gives null and is left out of the report.
        return value != null && Attribute.IsDefined(value.GetType(), typeof(SerializableAttribute)) && value.GetType().Assembly == typeof(TruckInventory).Assembly ? JsonUtility.ToJson(value) : null;
    }
}
