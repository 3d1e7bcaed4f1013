/*
 * Contract for widgets that have a blinking flag and a replaceable BlinkStrategy, plus a factory
 * for the default strategy.
 */
namespace Gui
{
    public interface IBlinker
    {
        bool blinking { get; set; }
        BlinkStrategy blinkStrategy { get; set; }

        BlinkStrategy makeDefaultBlinkStrategy();
    }
}
