/*
 * Fills a test window with five fixed sample rows and lets the user drag the window by its layout.
 * The constructor binds an observable collection of three-string items as the layout's data
 * context, then adds the rows.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace AirScreenPCClient
{
    public partial class TestWindow : Window
    {
        ObservableCollection<TestItem> itemList = new ObservableCollection<TestItem>();

        public TestWindow()
        {
            InitializeComponent();

            // An ObservableCollection notifies bound views of each add, so the rows added below
            // still appear after the context is set.
            MainLayout.DataContext = itemList;

            itemList.Add(new TestItem("AirScreen AP", "mac1", "-10dBm"));
            itemList.Add(new TestItem("AirScreen Server", "yxd1", "ap1"));
            itemList.Add(new TestItem("AirScreen Server", "yxd2", "ap2"));
            itemList.Add(new TestItem("AirScreen Server", "yxd3", "ap3"));
            itemList.Add(new TestItem("AirScreen Server", "yxd4", "ap4"));
        }

        private void MainLayout_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, which this check guarantees.
                DragMove();
            }
        }
    }

    /// <summary>
    /// Holds three display strings per row. Their meaning varies by row: the first sample puts a
    /// dBm reading in Info2.
    /// </summary>
    class TestItem
    {
        public string Name { get; set; }
        public string Info1 { get; set; }
        public string Info2 { get; set; }

        public TestItem(string name, string info1, string info2)
        {
            Name = name;
            Info1 = info1;
            Info2 = info2;
        }
    }
}
