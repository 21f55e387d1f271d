using CatChecker.Library.StateViewer;

namespace CatChecker.conf
{
    /// <summary>
    /// Kriterium einer Einstellung: ein Wert und der Status, der für ihn gilt
    /// </summary>
    public class ConfCriteriaItem
    {
        private string _value;
        private state _state;

        public ConfCriteriaItem(string value, state state)
        {
            _value = value;
            _state = state;
        }

        public string Value
        {
            get { return _value; }
        }

        public state State
        {
            get { return _state; }
        }
    }
}
