/*
 * LogCardView variant whose constructor switches on checkbox mode.
 */
namespace BraroZo.Controls
{
    public class LogCardCheckedView : LogCardView
    {
        public LogCardCheckedView():base()
        {
            // Runs after the base constructor, so this value wins.
            IsCheckBox = true;            
        }        
    }
}
