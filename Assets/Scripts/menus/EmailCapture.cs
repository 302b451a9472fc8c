/*
 * Collects an email once and hands it to a StorageCoreManager as its member ID, along with a
 * random GUID char ID kept in PlayerPrefs, then activates that manager. Because the email is also
 * stored in PlayerPrefs, Init replays a stored one automatically, and Show does nothing once any
 * email is stored.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class EmailCapture :  ModalPopup, ISerializationCallbackReceiver
{
    public static EmailCapture instance;

    public TMP_InputField inputField;
    public StorageCoreManager storageCoreManager;
    public bool initialized;
    
    public void OnAfterDeserialize ()
    {
        instance = this;
    }
    public void OnBeforeSerialize () { }

    public void Init ()
    {
        // The body runs at most once per instance.
        if ( initialized ) return;
        initialized = true;
        if ( PlayerPrefs.HasKey ("ground_email") )
        {
            Submit (PlayerPrefs.GetString ("ground_email", ""));
        }
    }

    public override void Show ()
    {
        if ( PlayerPrefs.HasKey ("ground_email")) return;
        base.Show ();
    }

    public void Submit ()
    {
        string email = inputField.text.Trim ();
        // Blank or whitespace-only input is ignored and the popup stays open.
        if ( email == "" ) return;
        
        PlayerPrefs.SetString ("ground_email", email);

        Submit (email);
        Hide ();
    }

    void Submit(string email)
    {
        storageCoreManager.memberID = email;
        // The char ID is generated only the first time and reused afterwards.
        if ( !PlayerPrefs.HasKey ("ground_char_id") )
        {
            PlayerPrefs.SetString ("ground_char_id", Guid.NewGuid ().ToString ());
        }
        storageCoreManager.charID = PlayerPrefs.GetString ("ground_char_id", "");
        storageCoreManager.gameObject.SetActive (true);
    }
}
