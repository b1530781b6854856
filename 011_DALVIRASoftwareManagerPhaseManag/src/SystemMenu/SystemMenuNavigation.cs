/*
 * Keeps a list of page numbers and a cursor into it; NextPage and PreviousPage move the cursor one
 * step and return that page, staying put at either end.
 */
using System.Collections.Generic;

namespace DALVIRA.SoftwareManager.PhaseManager.SystemMenu
{
    class SystemMenuNavigation
    {
        private List<int> pageList;

        public List<int> PageList { get => pageList; }
        int currentPosition;

        private bool isLastElement
        {
            get => pageList.Count - 1 == currentPosition;
        }

        private bool isFirstElement
        {
            get => currentPosition == 0;
        }

        public int NextPage
        {
            // Reading moves the cursor: with pages {3, 7} at position 0, the first read returns 7,
            // and later reads keep returning 7.
            get => isLastElement ? pageList[currentPosition] : pageList[++currentPosition];
        }
        public int PreviousPage
        {
            get => isFirstElement ? pageList[currentPosition] : pageList[--currentPosition];
        }

        public SystemMenuNavigation(int startPage)
        {
            pageList = new List<int>() { startPage };
            currentPosition = 0;
        }

        public void AddPage(int pageIndex)
        {
            pageList.Add(pageIndex);
        }
    }
}
