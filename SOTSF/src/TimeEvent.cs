/*
 * Holds a duration and an elapsed time in seconds behind plain get and set properties; the fields
 * are protected so derived types can read and advance them directly.
 */
namespace SOTSF
{
    public class TimeEvent
    {
        #region Member
        protected float _SecondsLong;
        protected float _SecondsPast;
        #endregion
        #region Constructors_Dispose
        public TimeEvent()
        {

        }
        #endregion
        #region Property_Fields
        public float SecondsLong
        {
            get { return _SecondsLong; }
            set { _SecondsLong = value; }
        }
        public float SecondsPast
        {
            get { return _SecondsPast; }
            set { _SecondsPast = value; }
        }
        #endregion
    }
}
