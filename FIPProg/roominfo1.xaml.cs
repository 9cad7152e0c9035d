/*
 * Draws one room tile with two labels, an occupancy type and a status, each on a background color
 * picked from a fixed brush set. MainWindow reuses each tile across updates by calling SetRoomType
 * and SetRoomStatus with the Korean labels its parser produces. A label outside the known set is
 * still shown, but the previous background stays.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FIPProg
{
    /// <summary>
    /// RoomInfo1.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RoomInfo1 : UserControl
    {

        // 기본적인 Brushes
        private SolidColorBrush Type_EmptyColorBrush = new SolidColorBrush();
        /// <summary>
        /// Each tile owns its own brushes, starting with no color. InitColor sets their colors, so
        /// it must run before either setter is used.
        /// </summary>
        private SolidColorBrush Type_DaesilColorBrush = new SolidColorBrush();
        private SolidColorBrush Type_SukbakColorBrush = new SolidColorBrush();
        private SolidColorBrush Type_CheckOutColorBrush = new SolidColorBrush();

        private SolidColorBrush Status_EmptyColorBrush = new SolidColorBrush();
        private SolidColorBrush Status_CheckInColorBrush = new SolidColorBrush();
        private SolidColorBrush Status_GoOutColorBrush = new SolidColorBrush();
        private SolidColorBrush Status_MadeCallColorBrush = new SolidColorBrush();
        private SolidColorBrush Status_CleaningColorBrush = new SolidColorBrush();

        public RoomInfo1()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so the named labels exist before any setter is
            // called.
            InitColor();
        }
        public void InitColor()
        {
            Type_EmptyColorBrush.Color      = Color.FromArgb(255, 81, 95, 105);
            Type_DaesilColorBrush.Color     = Color.FromArgb(255, 51, 157, 177);
            Type_SukbakColorBrush.Color     = Color.FromArgb(255, 149, 173, 57);
            Type_CheckOutColorBrush.Color   = Color.FromArgb(255, 144, 70, 209);

            // Empty rooms get a white status background; the other status brushes are colored.
            Status_EmptyColorBrush.Color    = Color.FromArgb(255, 255, 255, 255);
            Status_CheckInColorBrush.Color  = Color.FromArgb(255, 24, 76, 159);
            Status_GoOutColorBrush.Color    = Color.FromArgb(255, 239, 124, 27);
            Status_MadeCallColorBrush.Color = Color.FromArgb(255, 221, 49, 140);
            Status_CleaningColorBrush.Color = Color.FromArgb(255, 135, 135, 135); 
           

        }

        /// <summary>
        /// Known types are empty, daesil, sukbak and checkout. Any other text, including the empty
        /// string, is displayed but keeps the earlier background.
        /// </summary>
        public void SetRoomType(string strType)
        {
            RoomType.Content = strType;
            if (strType == "빈방")
            { 
                this.RoomTypeBack.Background = Type_EmptyColorBrush;
            }
            else if (strType == "대실")
            {
                this.RoomTypeBack.Background = Type_DaesilColorBrush;
            }
            else if (strType == "숙박")
            {
                this.RoomTypeBack.Background = Type_SukbakColorBrush;
            }
            else if (strType == "퇴실")
            {
                this.RoomTypeBack.Background = Type_CheckOutColorBrush;
            }
        }

        /// <summary>
        /// Known statuses are empty, check-in, out, cleaning requested and cleaning. Unknown text
        /// keeps the previous background, which may come from an earlier room shown in this tile.
        /// </summary>
        public void SetRoomStatus(string strStatus)
        {
            RoomClean.Content = strStatus;
            if (strStatus == "빈방")
            {
                this.RoomStatusBack.Background = Status_EmptyColorBrush;
            }
            else if (strStatus == "체크인")
            {
                this.RoomStatusBack.Background = Status_CheckInColorBrush;
            }
            else if (strStatus == "외출")
            {
                this.RoomStatusBack.Background = Status_GoOutColorBrush;
            }
            else if (strStatus == "청소요구")
            {
                this.RoomStatusBack.Background = Status_MadeCallColorBrush;
            }
            else if (strStatus == "청소중")
            {
                this.RoomStatusBack.Background = Status_CleaningColorBrush;
            }
        }

    }
}
