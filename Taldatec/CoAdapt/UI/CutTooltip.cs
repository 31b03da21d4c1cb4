/*
 * The cutting tool's tooltip is blank: Start only clears the text.
 */
using Taldatec.CoAdapt.MapEditor.Tools;

namespace Taldatec.CoAdapt.UI
{
    public class CutTooltip : ToolToolTip
    {
        private CutingTool _cuttingTool;
        
        protected override void Start()
        {
            base.Start();

            _tooltipText.text = "";
        }
    }
}
