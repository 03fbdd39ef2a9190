namespace Rewired {

    /// <summary>
    /// An interface to the Flight Pedals Template.
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate {

    /// <summary>
    /// Left Pedal - An IControllerTemplateAxis interface to the axis.
    /// </summary>
    IControllerTemplateAxis leftPedal { get; }
    /// <summary>
    /// Right Pedal - An IControllerTemplateAxis interface to the axis.
    /// </summary>
    IControllerTemplateAxis rightPedal { get; }
    /// <summary>
    /// Slide - An IControllerTemplateAxis interface to the axis.
    /// </summary>
    IControllerTemplateAxis slide { get; }
    }
}
