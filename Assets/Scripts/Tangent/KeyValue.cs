/*
 * Serializable pair of a key and a string value, used in JSON property lists; only Value can be
 * changed after load.
 */
namespace Tangent;

using UnityEngine;

[System.Serializable]
public class KeyValue
{
    [SerializeField]
    private string key;
    [SerializeField]
    private string value;

    public string Key => key;
    public string Value { get => value; set => this.value = value; }
}
