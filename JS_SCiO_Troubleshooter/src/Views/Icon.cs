/*
 * Names of the icons the troubleshooter views can show, including None.
 */
namespace JS_SCiO_Troubleshooter.Views
{
    public enum Icon
    {
        None,
        AlertCircleOutline,
        Barley,
        CheckboxBlankCircleOutline,
        CheckboxMarkedCircleOutline,
        Connection,
        Refresh,
        ViewModuleOutline
    }
}
