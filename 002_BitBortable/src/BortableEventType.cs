/*
 * Kinds of sort event that zones raise through RaiseEventAsync.
 */
namespace Bit.Bortable;

internal enum BortableEventType
{
    Start, End, Add, Remove, Update, Sort, Change
}
