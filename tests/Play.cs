using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The matchmaker and the Photon cloud are one per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Types commands into the example's two devices, as a player would, and reads what the scene holds.
/// </summary>
public class Play
{
    public readonly Host Host = new Host();

    public string Do(params string[] commands)
    {
        return string.Concat(commands.Select(Host.Execute));
    }

    public GameObject Alice(string name)
    {
        return Host.Alice.Find(name);
    }

    public string Text(string name)
    {
        return Alice(name).GetComponent<Text>().text;
    }

    public float X(string name)
    {
        return Alice(name).transform.localPosition.x;
    }

    public static T On<T>(Device device)
    {
        return device.Objects.SelectMany(o => o.GetComponents<T>()).First();
    }

    public static int Count(string output, string line)
    {
        return Regex.Matches(output, "^" + Regex.Escape(line) + "$", RegexOptions.Multiline).Count;
    }
}
