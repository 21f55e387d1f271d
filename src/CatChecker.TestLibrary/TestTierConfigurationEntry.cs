/*
 * Describes one configured test by its ID, category, class, label, constraint ID and active flag,
 * and holds lists of child tests and result listeners.
 */
using System;
using System.Collections.Generic;

namespace CatChecker.TestLibrary
{
    /// <summary>
    /// Datenkapselung eines Konfigurationseintrages für einen Test
    /// </summary>
    [Serializable]
    public class TestTierConfigurationEntry : ICloneable
    {
        public int testID;
        public string category;
        public string testClass;
        public string label;
        public int constraintID;
        public bool active = false;
        public List<TestTierConfigurationEntry> childTests;
        public List<TestResultListener> resultListeners;

        /// <summary>
        /// Copies only the scalar and string fields. childTests and resultListeners become new
        /// empty lists instead of copies, so a clone starts with no children and no listeners.
        /// </summary>
        public object Clone()
        {
            TestTierConfigurationEntry b = new TestTierConfigurationEntry();
            b.testID = this.testID;
            b.category = this.category;
            b.testClass = this.testClass;
            b.label = this.label;
            b.constraintID = this.constraintID;
            b.active = this.active;
            b.childTests = new List<TestTierConfigurationEntry>();
            b.resultListeners = new List<TestResultListener>();
            return b;
        }
    }
}
