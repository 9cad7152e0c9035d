/*
 * Shows a grid of room tiles filled from comma-separated records that a socket connection queues.
 * The constructor reads window, grid and room settings from Setup.ini, creates the tiles, opens
 * the connection through the ModuleCommunication singleton, sends a request and draws the first
 * reply. After that, a one-second UI timer updates the clock and the connection label and counts
 * ticks. A background thread watches that count, resends the request once it passes a limit, and
 * hands GetReceiveData back to the UI thread through the Dispatcher. GetReceiveData drains the
 * receive queue, parses each record, and updates the tiles and the raw-text log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Threading;
using WELTETIX;

namespace FIPProg
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        public static string MyConString = "SERVER=localhost; DATABASE=deposition; UID=root; PASSWORD=<password>;CharSet=utf8;";
        //-----------------
        //로그 표시 여부
        private static bool bLog = true;
         /// <summary>
         /// Both WriteLine overloads print to the console with a "MainWindow : " prefix, and only
         /// while bLog is true.
         /// </summary>
         private static void WriteLine(String strData)
        {
            if (bLog)
            {
                System.Console.WriteLine("MainWindow : " + strData);
            }
        }
        private static void WriteLine(int iData)
        {
            if (bLog)
            {
                System.Console.WriteLine("MainWindow : " + iData);
            }
        }

        //========================================
        //룸 INFO 
        private RoomInfo1[] _roomInfo = new RoomInfo1[600];
        /// <summary>
        /// Holds the tiles that are actually added to RoomGrid, indexed by display order.
        /// ComponentInit fills indexes 0 through roomcount, so the 600 slots allow a roomcount of
        /// at most 599.
        /// </summary>
        private RoomInfo1[] _roomInfo1 = new RoomInfo1[600];

        //합쳐진 Display Room Number List
        private String[] strRoomType     = new String[600];
        /// <summary>
        /// strRoomType and strRoomStatus keep the last text given to each tile, indexed like
        /// _roomInfo1.
        /// </summary>
        private String[] strRoomStatus   = new String[600];


        //=====================================
        //INI 설정 읽기/쓰기
        IniFile MyIni = new IniFile(null);

        // Delegate 
        private delegate void UpdateDelegate();

        //멤버 변수들
        String NowTime = "";

        DispatcherTimer _Timer;
        /// <summary>
        /// Tick interval in milliseconds. timerCnt therefore counts roughly seconds.
        /// </summary>
        int iTimer = 1000;

        ModuleCommunication ComModule;
        int iColumn;

        //메세지 수신 xh
        int _iReceiveCnt = 0;
        //==================
        //Room Info
        String strFloor;
        /// <summary>
        /// Number of ticks the background thread waits before it resends the request. It stays 0
        /// when the setting does not parse, so the resend then follows the first tick.
        /// </summary>
        int timerCntLimit;
        /// <summary>
        /// Incremented by the UI timer, then read and reset to 0 by recvThread.
        /// </summary>
        int timerCnt;
        /// <summary>
        /// Next grid slot for a shown tile. Only a "start" message resets it, while displayCnt
        /// restarts at every GetReceiveData call.
        /// </summary>
        int rCnt;

        Thread recvThread;
        bool bThreadRun=false;
        int iRoomCnt;
        public MainWindow()
        {
            InitializeComponent();
            //Default 값 진행
            Properties.Settings.Default.bStart = true;
            // Replaces the field's IniFile(null) before any setting is read. ComponentInit and
            // _SetWindowSetup both depend on it.
            MyIni = new IniFile("Setup.ini");
            ComponentInit();
            _SetWindowSetup();

            ComModule.mainSvrIP = MyIni.Read("serverIP", WELTETIX.setup.SYSTEM);
            int iValue = 0;

            string strValue = MyIni.Read("serverport", WELTETIX.setup.SYSTEM);

            // A port that does not parse skips StartComm, and _MainSvrSck then stays null.
            if (int.TryParse(strValue, out iValue))
            {
                ComModule.mainSvrPort = iValue;

                ComModule._main = this;
                // Creates the socket. If the connection attempt throws, _MainSvrSck stays null and
                // every later step checks for that.
                ComModule.StartComm();
                // Writes only when the socket reports a connection. Otherwise the first request is
                // silently skipped.
                sendCommand();
            }




            // Blocks the UI thread for four seconds so a reply can be queued before the first
            // draw.
            Thread.Sleep(4000);

            GetReceiveData();

           
            recvThread = new Thread(RecvThread);
            recvThread.IsBackground = true;

            bThreadRun = true; // loop 콘트롤 변수는 스레드에 진입하기 전에 초기화
            recvThread.Start();

            // The timer object itself was created in ComponentInit.
            _Timer.Interval = TimeSpan.FromMilliseconds(iTimer);
            _Timer.Tick += new EventHandler(Timer_Tick);
            _Timer.Start();
        }

        /// <summary>
        /// Loops until bThreadRun is cleared. Each pass sends a request, waits for the reply and
        /// draws it on the UI thread; if the socket is disconnected, it tries to reopen it instead.
        /// </summary>
        void RecvThread()
        {
            while(bThreadRun)
            {
                // With a limit of 10, this fires when timerCnt reaches 11, about eleven timer
                // ticks after the last reset.
                if(timerCnt>timerCntLimit)
                {
                    timerCnt = 0;
                    sendCommand();
                    // Gives the server four seconds to answer before the queue is read.
                    Thread.Sleep(4000);
                    if(ComModule.IsConnect())
                    {
                        // Invoke blocks this thread until Receive_data has run on the UI thread,
                        // which is the only thread allowed to touch the window's controls.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MainWindow.UpdateDelegate(Receive_data));
                    }
                    else if (ComModule._MainSvrSck != null)
                    {
                        // Reconnects only when a socket object exists; a null socket is never
                        // recreated here. The two-second pause follows the reopen attempt.
                        ComModule._MainSvrSck.startOpen();
                        Thread.Sleep(2000);
                    }
                }


            }
        }

        void Receive_data()
        {
            GetReceiveData();
        }
        /// <summary>
        /// Builds the grid and the tiles from the ini settings. It must run before anything uses
        /// ComModule, _Timer or the tiles.
        /// </summary>
        private void ComponentInit()
        {
            _Timer = new DispatcherTimer();
            ComModule = ModuleCommunication.GetInstance();

            //Window Row/Column Setting
            //===========================
            String strColumns = MyIni.Read("columns", WELTETIX.setup.WINDOW);
            // Convert.ToInt16 throws FormatException on non-numeric text and returns 0 for null.
            // iColumn is later the divisor for tile placement, so it must be at least 1.
            iColumn = Convert.ToInt16(strColumns);

            int iRows = Convert.ToInt16(MyIni.Read("rows", WELTETIX.setup.WINDOW));

            for (int i = 0; i < iColumn; i++)
            {
                ColumnDefinition tmpColumn = new ColumnDefinition();
                RoomGrid.ColumnDefinitions.Add(tmpColumn);
            }

            for (int j = 0; j < iRows; j++)
            {
                RowDefinition tmpRow = new RowDefinition();
                RoomGrid.RowDefinitions.Add(tmpRow);
            }
            //===========================

            strFloor = MyIni.Read("viewfloor",WELTETIX.setup.ROOM);
            String strTimerCntLimit = MyIni.Read("viewfloor", WELTETIX.setup.ROOM);

            int iValue = 0;
            // A value that parses is made positive and raised to at least 10. For example, -3
            // becomes 3 and then 10, while 25 stays 25.
            if (int.TryParse(strTimerCntLimit, out iValue))
            {
                timerCntLimit = Math.Abs(Convert.ToInt16(strTimerCntLimit));
                if(timerCntLimit<10)
                {
                    timerCntLimit = 10;
                }
            }
            iRoomCnt = Convert.ToInt16(MyIni.Read("roomcount", WELTETIX.setup.ROOM));



            // Creates roomcount+1 tiles. They stay collapsed until a record gives them a grid
            // slot.
            for (int i = 0; i< iRoomCnt+1;i++)
            {
                _roomInfo[i] = new RoomInfo1();
                _roomInfo1[i] = new RoomInfo1();

                RoomGrid.Children.Add(_roomInfo1[i]);

                _roomInfo1[i].Visibility = System.Windows.Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Positions and sizes the window from the window section, sets the title, and may hide the
        /// clock labels.
        /// </summary>
        private void _SetWindowSetup()
        {
            int iWidth = Convert.ToInt16(MyIni.Read("width", WELTETIX.setup.WINDOW));
            int iHeight = Convert.ToInt16(MyIni.Read("height", WELTETIX.setup.WINDOW));

            int iStartY = Convert.ToInt16(MyIni.Read("start_y", WELTETIX.setup.WINDOW));
            int iStartX = Convert.ToInt16(MyIni.Read("start_x", WELTETIX.setup.WINDOW));

            this.Top = iStartY;
            this.Left = iStartX;
            this.Width = iWidth;
            this.Height = iHeight;

            headTitle.Content = MyIni.Read("title", WELTETIX.setup.SYSTEM);
            String strTimeView = MyIni.Read("timeview", WELTETIX.setup.SYSTEM);
            // Any capitalization of FALSE hides the date and time labels; every other value keeps
            // them visible.
            if (strTimeView.ToUpper() == "FALSE")
            {
                lbNowdate.Visibility = System.Windows.Visibility.Collapsed;
                lbNowtime.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /*
         * Timer 이벤트 발생기
         */
        private void Timer_Tick(object sender, EventArgs e)
        {
            NowTime = DateTime.Now.ToString("HH:mm:ss");
            String NowDate = DateTime.Now.ToString("yyyy/MM/dd");

            // Resetting the time text on every tick keeps the status suffix appended by
            // GetCommunicationCheck from piling up.
            lbNowtime.Content = NowTime;
            lbNowdate.Content = NowDate;

            GetCommunicationCheck();
            timerCnt++;
        }


        /// <summary>
        /// Sends an empty string as the request. Nothing is sent while disconnected.
        /// </summary>
        private void sendCommand()
        {
            if (ComModule.IsConnect())
            {
                ComModule._MainSvrSck.Write("");
            }
        }


        /// <summary>
        /// Shows red "Com Error" when there is no socket or its bConnection is false, and green
        /// "Com OK" otherwise.
        /// </summary>
        private  void GetCommunicationCheck()
        {
            if (ComModule._MainSvrSck != null)
            {
                if (ComModule._MainSvrSck.bConnection.Equals(false))
                {
                    lbComCheck.Background = Brushes.Red;
                    lbComCheck.Content = "Com Error";
                }
                else
                {
                    lbComCheck.Background = Brushes.Green;
                    lbComCheck.Content = "Com OK";
                }

            }
            else
            {
                lbComCheck.Background = Brushes.Red;
                lbComCheck.Content = "Com Error";
            }

            // Appends the status text to the clock label, so both are visible even if lbComCheck
            // is not.
            lbNowtime.Content = lbNowtime.Content + "      " + lbComCheck.Content;
        }




        /// <summary>
        /// Must run on the UI thread, because it writes tbReceiveCnt, the room tiles and richtxt.
        /// </summary>
        private void GetReceiveData()
        {
            // Without a socket (port not parsed, or its creation failed) there is nothing to draw.
            if (ComModule._MainSvrSck == null)
            {
                return;
            }
             FlowDocument ResultDocument = new FlowDocument();

            Paragraph ResultP = new Paragraph();
            ResultDocument.Blocks.Add(ResultP);

             // The count is taken once. Messages queued during this loop wait for the next call.
             int ReceiveDataCnt = ComModule._MainSvrSck.receiveData.Count;
                    int displayCnt = 0;  // 디스플레이한 개수 밑에서 사용한다
            for (int i = 0; i < ReceiveDataCnt; i++)
            {
                _iReceiveCnt++;
                tbReceiveCnt.Text = _iReceiveCnt.ToString();


              
                String strReceive;
                // Dequeues while locked on the queue itself; any code that fills the queue must
                // lock the same object.
                lock (ComModule._MainSvrSck.receiveData)
                {
                    strReceive = ComModule._MainSvrSck.receiveData.Dequeue();
                }
                // "start" begins a new full list: both counters return to 0 so tiles are filled
                // again from the first slot.
                if (strReceive == "start")
                {
                    rCnt = 0;
                    displayCnt = 0;
                    continue;
                }

                String[] strArrayR = strReceive.Split(',');

                int iArrayCnt = strArrayR.Count();
                // A message whose first field is shorter than 22 characters is dropped whole, and
                // the log document is not replaced for it.
                if (strArrayR[0].Length >= (22))
                {
                    int unitCnt = 26;  // 25개 이상 되는지 체크하는 개수
                    String strRoomCleanStatus = "";  //객실상태 
                    String strRoomType = "";   //객실형태 

                    String strRoomNo = "";
                    String strRoomfloorNo = "";
                    String strRestRoomType = "";

                    int iStart;
                    // Example with 76 fields: iStart takes 0, 25 and 50, and stops at 75 because
                    // 75 is not below 51. That gives three records.
                    for (iStart = 0; iStart < iArrayCnt - 25; )
                    {
                        // displayCnt may reach iRoomCnt but not beyond, matching the tiles made in
                        // ComponentInit.
                        if (iRoomCnt < displayCnt)
                        {
                            break;
                        }
                        // Within a record, offset 1 is the room number, 3 the clean code, 4 the
                        // key code, 22 the floor and 23 the rent code. These fields are logged in
                        // bold red.
                        for (int iSystemOrder = iStart; iSystemOrder < (iStart + unitCnt); iSystemOrder++)
                        {
                            if (iSystemOrder < strArrayR.Count())
                            {
                                //서버에서 받은 전문내용 로그에 찍기

                                if (iSystemOrder == (unitCnt - 1))
                                {
                                    ResultP.Inlines.Add(new Run(strArrayR[iSystemOrder]));
                                }
                                else if (iSystemOrder == (iStart + 1))
                                {
                                    ResultP.Inlines.Add(new Bold(new Run(strArrayR[iSystemOrder] + ",")) { Foreground = Brushes.Red });

                                    strRoomNo = strArrayR[iSystemOrder];
                                }
                                else if (iSystemOrder == (iStart + 3))
                                {
                                    ResultP.Inlines.Add(new Bold(new Run(strArrayR[iSystemOrder] + ",")) { Foreground = Brushes.Red });
                                    //객실청소 Status값
                                    strRoomCleanStatus = GetClean(strArrayR[iSystemOrder]);

                                }

                                else if (iSystemOrder == (iStart + 4)) //객실의 타입
                                {
                                    ResultP.Inlines.Add(new Bold(new Run(strArrayR[iSystemOrder] + ",")) { Foreground = Brushes.Red });
                                    strRoomType = GetType(strArrayR[iSystemOrder]);
                                }

                                else if (iSystemOrder == (iStart + 22))
                                {
                                    ResultP.Inlines.Add(new Bold(new Run(strArrayR[iSystemOrder] + ",")) { Foreground = Brushes.Red });
                                    strRoomfloorNo = strArrayR[iSystemOrder];
                                }
                                else if(iSystemOrder == (iStart + 23))
                                {
                                    ResultP.Inlines.Add(new Bold(new Run(strArrayR[iSystemOrder] + ",")) { Foreground = Brushes.Red });
                                    strRestRoomType = GetRentType(strArrayR[iSystemOrder]);
                                }
                                else
                                {
                                    ResultP.Inlines.Add(new Run(strArrayR[iSystemOrder] + ","));
                                }

                            }
                        }

                        // A viewfloor of "0" shows every floor; any other value shows only records
                        // whose floor field matches it exactly.
                        if ((strFloor == strRoomfloorNo) || (strFloor == "0"))
                        {
                            _roomInfo1[displayCnt].RoomNum.Content = strRoomNo;
                            _roomInfo1[displayCnt].SetRoomType(strRestRoomType);
                            _roomInfo1[displayCnt].SetRoomStatus(strRoomCleanStatus);

                            // An empty rent type with a cleaning-requested or cleaning status is
                            // shown as checked-out (퇴실), so the tile gets the checkout color.
                            if (strRoomCleanStatus == "청소요구" || strRoomCleanStatus == "청소중")
                            {
                                if (strRestRoomType == "빈방")
                                {
                                    strRestRoomType = "퇴실";
                                }
                                this.strRoomType[displayCnt] = strRestRoomType;
                                _roomInfo1[displayCnt].SetRoomType(strRestRoomType);
                                this.strRoomStatus[displayCnt] = strRoomCleanStatus;
                            }
                            else
                            {
                                this.strRoomType[displayCnt] = strRestRoomType;
                                _roomInfo1[displayCnt].SetRoomType(strRestRoomType);
                                this.strRoomStatus[displayCnt] = strRoomCleanStatus;
                            }





                            // Fills the grid row by row. With 4 columns, rCnt 9 goes to column 1,
                            // row 2.
                            Grid.SetColumn(_roomInfo1[displayCnt], rCnt % iColumn);
                            Grid.SetRow(_roomInfo1[displayCnt], rCnt / iColumn);
                            _roomInfo1[displayCnt].Visibility = System.Windows.Visibility.Visible;

                            rCnt++;
                            displayCnt++;

                        }
                        unitCnt = 25;
                        iStart = (iStart + unitCnt);

                    }
                    // 스레드가 도는 와중에 richtxt에 접근할시 threadError OUT of Thread.
                    richtxt.Document = ResultDocument;
                }
            }


        }

        /// <summary>
        /// Maps the clean-status code to the label that RoomInfo1.SetRoomStatus colors. L2 and O2
        /// both mean cleaning (청소중), and any other code gives an empty string.
        /// </summary>
        private String GetClean(String str)
        {
            String strRet = "";
            if (str == "E0")
            {
                strRet = "빈방";
            }
            else if (str == "L1")
            {
                strRet = "체크인";
            }
            else if (str == "L2")
            {
                strRet = "청소중";
            }
            else if (str == "L4")
            {
                strRet = "외출";
            }
            else if (str == "O1")
            {
                strRet = "청소요구";
            }
            else if (str == "O2")
            {
                strRet = "청소중";
            }
            return strRet;
        }

        /// <summary>
        /// This overload takes a string, so it does not replace object.GetType(). It maps the key
        /// code to a label, and unknown codes give an empty string.
        /// </summary>
        private String GetType(String str)
        {
            String strRet = "";
            if (str == "81")
            {
                strRet = "문열림";
            }
            else if (str == "84")
            {
                strRet = "재실키";
            }
            else if (str == "80")
            {
                strRet = "키 없음";
            }
            else if (str == "88")
            {
                strRet = "청소키";
            }
            else if (str == "90")
            {
                strRet = "응급호출";
            }
            return strRet;
        }
        /// <summary>
        /// Maps the rent code: 0 empty (빈방), 1 daesil (대실), 2 sukbak (숙박). Other values give an
        /// empty string, which SetRoomType shows without changing the color.
        /// </summary>
        private String GetRentType(String str)
        {
            String strRet = "";
            if (str == "0")
            {
                strRet = "빈방";
            }
            else if (str == "1")
            {
                strRet = "대실";
            }
            else if (str == "2")
            {
                strRet = "숙박";
            }
            return strRet;
        }

        /// <summary>
        /// Stops the clock first, so no tick reads the socket while ModuleCommunication closes it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _Timer.Stop();
            ComModule.Close();
        }


        /// <summary>
        /// Sends a request by hand, outside the timer cycle.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            sendCommand();
        }

        /// <summary>
        /// Clears only ReceivedText; the richtxt log is left as it is.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            ReceivedText.Text = "";
        }

        /// <summary>
        /// Ends the process at once with code 0, skipping Window_Closing and the socket Close.
        /// </summary>
        private void Btn_Exit_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        private void ExitBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Environment.Exit(0);
        }

    }

    //------------------------------------------------
    internal class ModuleCommunication
    {
        public MainWindow _main;
        /// <summary>
        /// ModuleCommunication is a lazily created singleton. GetInstance builds it only while
        /// Settings.bStart is true.
        /// </summary>
        private static ModuleCommunication _Communication;
       
        /// <summary>
        /// Stays null until init_Communication creates it successfully. MainWindow checks for null
        /// before each use.
        /// </summary>
        public SocketMainCtrl.MainSvrSocket _MainSvrSck;
        //-----------------
        //로그 표시 여부
        private static bool bLog = true;

        private static void WriteLine(String strData)
        {
            if (bLog)
            {
                System.Console.WriteLine("ModuleCommunication : " + strData);
            }
        }
        private static void WriteLine(int iData)
        {
            if (bLog)
            {
                System.Console.WriteLine("ModuleCommunication : " + iData);
            }
        }

        //-----------------
        //작위적으로 Communication 시작을 위함
        private bool bConnect = false;
        //-----------------
        //저장할 Thread 관련 변수들
        private int iSleep = 500;
        /// <summary>
        /// Keeps SaveStatus looping; Close clears it.
        /// </summary>
        private bool IsRun = true;

        //-----------------
        //SERVER 정보
        public string mainSvrIP = "203.0.113.10";
        
        /// <summary>
        /// The defaults are replaced by the constructor of MainWindow with the serverIP and
        /// serverport settings before StartComm runs.
        /// </summary>
        public int mainSvrPort = 13687;
        
        private ModuleCommunication()
        {
        }

        /// <summary>
        /// Safe to call before a socket exists; it then returns false.
        /// </summary>
        public Boolean IsConnect()
        {
            return _MainSvrSck != null && _MainSvrSck.bConnection;
        }
        public void StartComm()
        {


            // Connects only when bStart is set. The result is kept in bConnect.
            if (FIPProg.Properties.Settings.Default.bStart)
            {
                bConnect = init_Communication();
            }
        }
        /// <summary>
        /// Sleeps in 500 ms steps until Close sets IsRun to false. It blocks whichever thread calls
        /// it.
        /// </summary>
        public void SaveStatus()
        {
            while (IsRun)
            {
                Thread.Sleep(iSleep);
            }
        }
        /// <summary>
        /// Returns null while bStart is false and no instance exists yet. Once created, the same
        /// instance is returned whatever bStart is.
        /// </summary>
        public static ModuleCommunication GetInstance()
        {
            if (FIPProg.Properties.Settings.Default.bStart)
            {
                if (_Communication == null)
                {
                    _Communication = new ModuleCommunication();
                }
            }


            return _Communication;
        }



        private bool init_Communication()
        {
            bool bRet = false;
            try
            {
                // If the constructor throws, the assignment never happens and _MainSvrSck keeps
                // its previous value.
                _MainSvrSck = new SocketMainCtrl.MainSvrSocket("MainServer", mainSvrIP, mainSvrPort);
                bRet = _MainSvrSck.bConnection;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                bRet = false;
            }
            return bRet;
        }


        /// <summary>
        /// Stops SaveStatus and closes the socket if one exists.
        /// </summary>
        public void Close()
        {
            IsRun = false;
            // Closes the socket whenever it exists, also after its receive loop has ended.
            if (_MainSvrSck != null)
            {
                _MainSvrSck.Close();
            }
        }
    }
}
