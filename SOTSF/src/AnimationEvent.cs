/*
 * Steps a cell index from a start cell toward an end cell over a fixed number of seconds, driven
 * by the elapsed time passed to GetNextCell on each frame. Changing the start, end or length
 * reruns Calculate to rederive the rate, and Restart rewinds the clock so the same event can play
 * again.
 */
namespace SOTSF
{
    public class AnimationEvent
    {
        #region Member_information
        private int _MiddleCell;
        private int _StartCell;
        private int _EndCell;
        private int _CurrentCell;
        private float _CellPerSecond;
        private float _SecondsLong;
        private float _SecondsPast;
        #endregion
        #region Constructors_and_Dispose
        public AnimationEvent(int CellStart, int CellEnd, float Duration)
        {
            _StartCell = CellStart;
            _EndCell = CellEnd;
            // Integer division rounds the middle toward the end cell: 3 to 10 gives 10 - 7/2 = 7.
            _MiddleCell = _EndCell - ((_EndCell - _StartCell) / 2);
            _CurrentCell = _StartCell;
            _SecondsLong = Duration;
            _SecondsPast = 0;
            Calculate();
        }
        #endregion
        #region Preform_Animation_Function
        public int GetNextCell(float ElapsedTime)
        {
            if(_SecondsPast >= _SecondsLong)
                return -1;  // Notify the system to quit the animation
            // The cell comes from time accumulated before this call, so the first call returns the
            // start cell; 0 to 10 over 2 seconds gives 5 cells per second, and after 0.5 seconds
            // the cell is 2.
            _CurrentCell = (int)((_StartCell)+(_SecondsPast * _CellPerSecond));
            _SecondsPast += ElapsedTime;
            // The call that crosses the length returns the end cell once; every later call returns
            // -1 until Restart.
            if(_SecondsPast >= _SecondsLong)
                return _EndCell;
            return _CurrentCell;
        }
        #endregion
        #region Special_Access_Functions
        public int Restart()
        {
            _SecondsPast = 0;
            _CurrentCell = _StartCell;
            return _StartCell;
        }
        private void Calculate()
        {
            _CellPerSecond = (_EndCell - _StartCell) / _SecondsLong;
        }
        public bool IsMiddleCell()
        {
            // The check is an exact match against the cell from the last GetNextCell, so a run
            // that steps past the middle never reports it.
            if(_CurrentCell == _MiddleCell)
                return true;
            return false;
        }
        #endregion
        #region Property_Fields
        public int CurrentCell
        {
            get { return _CurrentCell;}
            set { _CurrentCell = value;}
        }
        public int StartCell
        {
            get { return _StartCell; }
            set { _StartCell = value; Calculate(); }
        }
        public int EndCell
        {
            get { return _EndCell; }
            set { _EndCell = value; Calculate(); }
        }
        public float CellPerSecond
        {
            get { return _CellPerSecond;  }
            set { _CellPerSecond = value; }
        }
        public float SecondsLong
        {
            get { return _SecondsLong;  }
            set { _SecondsLong = value; Calculate(); }
        }
        public float SecondsPast
        {
            get { return _SecondsPast; }
            set { _SecondsPast = value; }
        }
        #endregion
    }
}
