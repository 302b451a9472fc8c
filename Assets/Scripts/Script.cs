using Miniscript;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// A utility class for writing scripts in MiniScript, and executing them.
/// </summary>
public class Script
{
  /// <summary>A delegate that intrinsics can call when they're done.</summary>
  public delegate void IntrinsicCallback(Value value);
  /// <summary>A delegate that receives the context for the intrinsic code, and a callback for when it's done.</summary>
  public delegate void IntrinsicCode(TAC.Context context, IntrinsicCallback callback);
  /// <summary>A delegate that receives the context for the intrinsic code.</summary>
  public delegate void IntrinsicCodeNoCallback(TAC.Context context);

  /// <summary>A class for passing parameters to intrinsics that require them.</summary>
  public class Params : Dictionary<string, Value> { }

  static ScriptHelper helper;

  /// <summary>The source code of this script, in MiniScript.</summary>
  public string source;

  Interpreter interpreter;
  /// <summary>Whether this script is currently running.</summary>
  public bool running;

  static Script()
  {
    // The helper object survives scene loads and advances unfinished scripts every frame. Any
    // active-scene change stops all of them.
    if (helper == null)
    {
      helper = new GameObject("ScriptHelpder").AddComponent<ScriptHelper>();
      Object.DontDestroyOnLoad(helper.gameObject);
    }

    SceneManager.activeSceneChanged += delegate (Scene scene1, Scene scene2) { CleanUpAllScripts(); };
  }

  /// <summary>Will stop and clean up all scripts currently alive.</summary>
  public static void CleanUpAllScripts()
  {
    helper.CleanUp();
  }

  /// <summary>Create a new Script from source code in MiniScript.</summary>
  /// <param name="source">The MiniScript code.</param>
  public Script(string source)
  {
    // A leading '@' loads a TextAsset from Resources/Scripts. For example, "@Intro\Start.txt"
    // becomes "Scripts/Intro/Start". If the asset is missing, Resources.Load returns null and
    // .text throws.
    if (source.Length > 0 && source[0] == '@')
    {
      // Load text asset
      source = source.Substring(1);
      // Replace backslashes with slashes, and remove extensions if present
      source = Path.GetDirectoryName("Scripts/" + source).Replace('\\', '/') + "/" + Path.GetFileNameWithoutExtension(source);
      source = Resources.Load<TextAsset>(source).text;
    }
    this.source = source;
    // Create and initialize interpreter, with source code
    interpreter = new Interpreter();
    interpreter.standardOutput = delegate (string s) { Debug.Log(s); };
    interpreter.implicitOutput = delegate (string s) { Debug.Log(s); };
    interpreter.errorOutput = delegate (string s) { Debug.LogError(s); };
    // Compiled once here. Run restarts the same program when it has finished.
    interpreter.Reset(source);
    interpreter.Compile();
  }

  /// <summary>Add a global function/intrinsic that this and other scripts can use.</summary>
  /// <param name="name">The name of the function as it will be accessible from MiniScript</param>
  /// <param name="handler">The code to run when this function is called</param>
  public static void Register(string name, IntrinsicCode handler)
  {
    Intrinsic i = Intrinsic.Create(name);
    i.code = delegate (TAC.Context context, Intrinsic.Result partialResult)
    {
      // The first call, with a null partialResult, starts the handler and returns an unfinished
      // result. Later calls return that same object until the callback sets done. A handler that
      // calls back at once finishes on the first call.
      if (partialResult == null)
      {
        partialResult = new Intrinsic.Result(null, false);
        handler(context, delegate (Value val)
        {
          partialResult.result = val;
          partialResult.done = true;
        });
      }
      return partialResult;
    };
  }

  /// <summary>Add a global function/intrinsic that this and other scripts can use.</summary>
  /// <param name="name">The name of the function as it will be accessible from MiniScript</param>
  /// <param name="handler">The code to run when this function is called</param>
  public static void Register(string name, IntrinsicCodeNoCallback handler)
  {
    Intrinsic i = Intrinsic.Create(name);
    i.code = delegate (TAC.Context context, Intrinsic.Result partialResult)
    {
      handler(context);
      // Handlers without a callback always finish in a single call.
      return new Intrinsic.Result(null, true);
    };
  }

  /// <summary>Add a global function/intrinsic that this and other scripts can use.</summary>
  /// <param name="name">The name of the function as it will be accessible from MiniScript</param>
  /// <param name="parameters">The parameters this intrinsic expects to receive</param>
  /// <param name="handler">The code to run when this function is called</param>
  public static void Register(string name, Params parameters, IntrinsicCode handler)
  {
    Intrinsic i = Intrinsic.Create(name);
    foreach (var entry in parameters)
    {
      i.AddParam(entry.Key, entry.Value);
    }
    i.code = delegate (TAC.Context context, Intrinsic.Result partialResult)
    {
      if (partialResult == null)
      {
        partialResult = new Intrinsic.Result(null, false);
        handler(context, delegate (Value val)
        {
          partialResult.result = val;
          partialResult.done = true;
        });
      }
      return partialResult;
    };
  }

  /// <summary>Add a global function/intrinsic that this and other scripts can use.</summary>
  /// <param name="name">The name of the function as it will be accessible from MiniScript</param>
  /// <param name="parameters">The parameters this intrinsic expects to receive</param>
  /// <param name="handler">The code to run when this function is called</param>
  public static void Register(string name, Params parameters, IntrinsicCodeNoCallback handler)
  {
    Intrinsic i = Intrinsic.Create(name);
    foreach (var entry in parameters)
    {
      i.AddParam(entry.Key, entry.Value);
    }
    i.code = delegate (TAC.Context context, Intrinsic.Result partialResult)
    {
      handler(context);
      return new Intrinsic.Result(null, true);
    };
  }

  /// <summary>Starts the script's execution.</summary>
  public void Run()
  {
    if (interpreter.done)
    {
      interpreter.Restart();
    }
    // The time limit is int.MaxValue, so this returns only when the script is done or the
    // interpreter returns early.
    interpreter.RunUntilDone(int.MaxValue, true);
    running = !interpreter.done;
    // If the script hasn't finished yet, add it to the scripts the helper keeps track of
    if (!interpreter.done && !helper.scripts.Contains(this))
    {
      helper.scripts.Add(this);
    }
  }

  /// <summary>A monobehavior to help run scripts that can run forever
  /// and to clean up everything when the scene changes.</summary>
  public class ScriptHelper : MonoBehaviour
  {
    /// <summary>All the currently active scripts.</summary>
    public List<Script> scripts = new List<Script>();

    /// <summary>Stops all currently active scripts.</summary>
    internal void CleanUp()
    {
      for (int i = 0; i < scripts.Count; i++)
      {
        scripts[i].interpreter.Stop();
        scripts[i].running = false;
      }
      scripts.Clear();
    }

    void Update()
    {
      for (int i = 0; i < scripts.Count; i++)
      {
        Script s = scripts[i];
        s.interpreter.RunUntilDone(int.MaxValue, true);
        if (s.interpreter.done)
        {
          s.running = false; // In case the script stops itself
          // The list can change while a script runs. Decrementing i after RemoveAt keeps the next
          // script from being skipped.
          if (scripts.Contains(s))
          {
            scripts.RemoveAt(i--);
          }
        }
      }
    }
  }
}
