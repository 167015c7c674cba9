namespace RENBEMEX.Match.Common.Interfaces
{
    /// <summary>
    /// This interface enables and has implemented by Menu item to link windows.
    /// </summary>
    public interface IMenuInfo
    {

        /// <summary>
        /// This property can be used while extending menu code functionality for document numbering purpose.
        /// </summary>
        string MenuCode { get; set; }

        /// <summary>
        /// Numeric identifier of the menu item that the window is linked to.
        /// </summary>
        int MenuId { get; set; }

        string MenuDisplayText { get; set; }
    
        /// <summary>
        /// Caption shown on the window opened from this menu item.
        /// </summary>
        string WindowTitle { get; set; }

    }
}
