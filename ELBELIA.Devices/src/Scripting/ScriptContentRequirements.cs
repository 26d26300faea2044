/*
 * Holds the regex rules that a script's text must or must not match. Each ScriptContentRequirement
 * pairs a pattern with an AllowMissing flag, and ScriptContentRequirements keeps two lists of
 * them. ScriptHelper.ValidateScriptText reads these lists, and ScriptHelper appends its own
 * default rules to a caller's lists before validating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ELBELIA.Devices.Scripting
{
    public class ScriptContentRequirement
    {
        #region Constructors (1) 

        /// <summary>
        /// AllowMissing only affects must-contain rules; validation ignores it for must-not-contain
        /// rules. A null or empty pattern is skipped in both lists.
        /// </summary>
        public ScriptContentRequirement([Localizable(false)] string regex, bool allowMissing)
        {
            Regex = regex;
            AllowMissing = allowMissing;
        }

        #endregion Constructors 

        #region Public Properties (2) 

        public string Regex { get; private set; }
        public bool AllowMissing { get; private set; }

        #endregion Public Properties 
    }

    public class ScriptContentRequirements
    {
        #region Constructors (2) 

        public ScriptContentRequirements(IEnumerable<ScriptContentRequirement> mustContain, IEnumerable<ScriptContentRequirement> mustNotContain)
        {
            // Copies the given elements into a new list, so later additions don't touch the
            // caller's collection; a null argument yields an empty list.
            MustContain = mustContain != null
                ? new List<ScriptContentRequirement>(mustContain)
                : new List<ScriptContentRequirement>();
            MustNotContain = mustNotContain != null
                ? new List<ScriptContentRequirement>(mustNotContain)
                : new List<ScriptContentRequirement>();
        }

        public ScriptContentRequirements()
            : this(new List<ScriptContentRequirement>(), new List<ScriptContentRequirement>())
        {
        }

        #endregion Constructors 

        #region Public Properties (2) 

        public List<ScriptContentRequirement> MustContain { get; private set; }

        public List<ScriptContentRequirement> MustNotContain { get; private set; }

        #endregion Public Properties 

        #region Public Methods (4) 

        public void AddMustContainItem(ScriptContentRequirement requirement)
        {
            // Null is rejected here, while the range methods below pass their argument straight to
            // List.AddRange, which throws ArgumentNullException for a null list.
            if (requirement == null)
            {
                throw new ArgumentNullException("requirement");
            }
            MustContain.Add(requirement);
        }

        public void AddMustNotContainItem(ScriptContentRequirement requirement)
        {
            if (requirement == null)
            {
                throw new ArgumentNullException("requirement");
            }
            MustNotContain.Add(requirement);
        }

        /// <summary>
        /// Duplicates are not filtered, so adding the same rules twice makes them checked twice.
        /// </summary>
        public void AddMustContainItems(List<ScriptContentRequirement> mustContain)
        {
            MustContain.AddRange(mustContain);
        }

        public void AddMustNotContainItems(List<ScriptContentRequirement> mustNotContain)
        {
            MustNotContain.AddRange(mustNotContain);
        }

        #endregion Public Methods 
    }
}
