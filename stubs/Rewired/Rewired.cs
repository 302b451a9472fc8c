// Stand-in for Rewired (namespace Rewired), written for this .NET build: no controller is ever
// connected. ReInput is never ready, it has no controller templates and its events never fire,
// so the game's InputManager stays on the keyboard.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public static class ReInput
    {
        public sealed class ControllerHelper
        {
            internal ControllerHelper() { }
            public IList<T> GetControllerTemplates<T>() where T : IControllerTemplate => Array.Empty<T>();
        }

        /// <summary>
        /// Rewired reports true once its manager has initialized, but this stub gives false in
        /// every case, so callers that check it first skip all controller reads.
        /// </summary>
        public static bool isReady => false;
        public static ControllerHelper controllers { get; } = new ControllerHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent { add { } remove { } }
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent { add { } remove { } }
        public static event Action InitializedEvent { add { } remove { } }
    }

    public sealed class ControllerStatusChangedEventArgs
    {
        internal ControllerStatusChangedEventArgs() { }
    }

    public abstract class Controller
    {
        public string name { get; protected set; }
    }

    public interface IControllerTemplateElement { }

    public interface IControllerTemplateButton : IControllerTemplateElement
    {
        bool value { get; }
        bool justPressed { get; }
    }

    public interface IControllerTemplateAxis : IControllerTemplateElement
    {
        float value { get; }
        float valuePrev { get; }
        IControllerTemplateButton AsButton { get; }
    }

    public interface IControllerTemplateThumbStick : IControllerTemplateElement
    {
        IControllerTemplateAxis horizontal { get; }
        IControllerTemplateAxis vertical { get; }
    }

    public interface IControllerTemplate
    {
        Controller controller { get; }
        IControllerTemplateElement GetElement(int elementId);
    }

    public interface IGamepadTemplate : IControllerTemplate
    {
        IControllerTemplateThumbStick leftStick { get; }
    }
}
