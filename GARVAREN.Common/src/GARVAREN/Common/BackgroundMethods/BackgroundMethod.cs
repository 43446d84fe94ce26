/*
 * Base for a unit of long-running work. A subclass supplies a title, labels, a message and two
 * progress totals through GetInitialValues, then does its work in DoWork against the processor
 * passed in. It reports failure through AllOk and ErrorMessage.
 */
namespace GARVAREN.Common.BackgroundMethods
{
    public struct BackgroundValues
    {
        public string title;
        public string label;
        public string msg;
        public int totalMain;
        public string labelMain;
        public int totalSecondary;
        public string labelSecondary;
    }

    public abstract class BackgroundMethod
    {

        #region Members

        /// <summary>
        /// Defaults to true, so a method that never reports failure reads as successful.
        /// </summary>
        private bool allOk = true;

        public bool AllOk
        {
            get { return allOk; }
            set { allOk = value; }
        }

        private string errorMessage = "";

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        #endregion

        #region abstract methods

        public abstract BackgroundValues GetInitialValues();
        public abstract void DoWork(BackgroundProcessing backgroundProcessing);

        #endregion

    }
}
