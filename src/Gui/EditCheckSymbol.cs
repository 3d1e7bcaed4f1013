/*
 * Delegate that takes an edit widget and one character and returns a bool decision for that
 * character.
 */
namespace Gui
{
    public delegate bool EditCheckSymbol(EditWidget theEdit, char symbol);
}
