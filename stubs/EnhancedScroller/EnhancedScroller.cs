// Stand-in for EnhancedScroller (EnhancedUI.EnhancedScroller), a plain one: nothing is drawn or
// scrolled and every row is a live cell. Setting Delegate asks for a reload on the scroller's next
// Update, as the asset does; ReloadData asks the delegate for the number of cells, their sizes and
// each cell (the delegate calls GetCellView(prefab), which instantiates the prefab under the
// scroller), and keeps them; the cells of the previous load are destroyed.
// RefreshActiveCellViews calls RefreshCellView on each kept cell.
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public virtual void RefreshCellView() { }
    }

    public class EnhancedScroller : MonoBehaviour
    {
        private IEnhancedScrollerDelegate scrollerDelegate;
        private bool reloadData;
        private readonly List<EnhancedScrollerCellView> cellViews = new List<EnhancedScrollerCellView>();

        public IEnhancedScrollerDelegate Delegate
        {
            get { return scrollerDelegate; }
            set { scrollerDelegate = value; reloadData = true; }
        }

        public void ReloadData()
        {
            reloadData = false;
            foreach (EnhancedScrollerCellView old in cellViews) Destroy(old.gameObject);
            cellViews.Clear();
            if (scrollerDelegate == null) return;
            int count = scrollerDelegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++)
            {
                // The sizes would lay the cells out; nothing is drawn here.
                scrollerDelegate.GetCellViewSize(this, i);
                cellViews.Add(scrollerDelegate.GetCellView(this, i, i));
            }
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            EnhancedScrollerCellView view = Instantiate(cellPrefab, transform);
            view.gameObject.SetActive(true);
            return view;
        }

        public void RefreshActiveCellViews()
        {
            foreach (EnhancedScrollerCellView view in cellViews.ToArray()) view.RefreshCellView();
        }

        private void Update()
        {
            if (reloadData) ReloadData();
        }
    }
}
