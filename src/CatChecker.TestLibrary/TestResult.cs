/*
 * Holds one test outcome in a serializable container: the test ID, a state, a message, and an
 * optional result payload tagged with its data type. Fields are set only through the constructors,
 * because every property has a getter only.
 */
using System;
using CatChecker.ServicesLibrary;
using CatChecker.Library.StateViewer;

namespace CatChecker.TestLibrary
{
    #region TestResult

    /// <summary>
    /// Einfache Datenklasse als Container von Testergebnissen
    /// </summary>
    [Serializable]
    public class TestResult
    {
        int _testID;
        state _state;
        string _message;
        TestResultDataType _resultDataType;
        object _resultData;

        public int testID
        {
            get { return _testID; }
        }
        public state state
        {
            get { return _state; }
        }
        public string message
        {
            get { return _message; }
        }

        /// <summary>
        /// Sets only state and message, so testID stays 0, resultData stays null and resultDataType
        /// keeps its default.
        /// </summary>
        public TestResult(state s, string m)
        {
            this._state = s;
            this._message = m;
        }

        public TestResultDataType resultDataType
        {
            get { return _resultDataType; }
        }
        public object resultData
        {
            get { return _resultData; }
        }

        /// <summary>
        /// Leaves every field at its default, and nothing can change them afterwards.
        /// </summary>
        public TestResult()
        {
        }
        public TestResult(int testID, state state, string message, object resultData, TestResultDataType resultDataType)
        {
            this._testID = testID;
            this._state = state;
            this._message = message;
            this._resultData = resultData;
            this._resultDataType = resultDataType;
        }
    }

    #endregion
}
