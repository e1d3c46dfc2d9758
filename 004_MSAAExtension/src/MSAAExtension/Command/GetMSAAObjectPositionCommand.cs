/*
 * Reports the target accessible object's rectangle from GetRect as Left, Top, Width and Height
 * strings; the static helper is also used by CaptureObjectCommand when it builds a capture result.
 */
using System;
using System.Collections.Generic;

using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Command
{
    public class GetMSAAObjectPositionCommand : MSAACommand
    {
        #region Const String

        public const string ActionName = "GetElementPosition";
        public const string LeftAttr = "Left";
        public const string TopAttr = "Top";
        public const string WidthAttr = "Width";
        public const string HeightAttr = "Height";

        #endregion

        #region Properties

        public override string Name
        {
            get
            {
                return GetMSAAObjectPositionCommand.ActionName;
            }
        }

        #endregion

        #region Methods

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            result.IsSuccess = false;

            // If the base class resolved no target, the result fails and carries no attributes.
            if (this._targetObj == null)
            {
                return result;
            }

            result.ElementAttributes.Add(GetObjectPositionAttrs(this._targetObj));
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// Returns an empty dictionary for a null object instead of throwing. For example, a
        /// rectangle at (100, 50) sized 200x30 gives Left "100", Top "50", Width "200" and Height
        /// "30".
        /// </summary>
        public static Dictionary<string, string> GetObjectPositionAttrs(
            MSAAObject obj)
        {
            Dictionary<string, string> retDict =
                new Dictionary<string, string>();
            if (obj != null)
            {
                System.Drawing.Rectangle rect = obj.GetRect();

                retDict.Add(LeftAttr, rect.Left.ToString());
                retDict.Add(TopAttr, rect.Top.ToString());
                retDict.Add(WidthAttr, rect.Width.ToString());
                retDict.Add(HeightAttr, rect.Height.ToString());
            }

            return retDict;
        }

        #endregion
    }
}
