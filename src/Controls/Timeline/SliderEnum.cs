/*
 * Identifies a timeline slider; Start has value zero, so an unset field of this type reads as
 * Start.
 */
namespace Rendario.Infra.LogViewer.Controls.Timeline
{
    public enum SliderEnum
    {
        Start,  
        End,
        Current,       
        Unknown,
    }
}
