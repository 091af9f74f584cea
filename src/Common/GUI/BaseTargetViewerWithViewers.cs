/*
 * Base for a target viewer that fills a grid with copies of one prefab. Awake runs the base setup,
 * then checks with LogType.Error that the prefab and grid are assigned. Subclasses call
 * CreateViewers to add instances under the grid and to the shared viewers list.
 */
using System.Collections.Generic;
using Common.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Common.GUI
{
    public abstract class BaseTargetViewerWithViewers<TTarget, TViewerPrefab> : BaseTargetViewer<TTarget> 
		where TTarget : class 
		where TViewerPrefab : MonoBehaviour
    {
        [SerializeField]
        private TViewerPrefab viewerPrefab;

        [SerializeField]
        private GridLayoutGroup grid;

        protected readonly List<TViewerPrefab> viewers = new List<TViewerPrefab>();

        protected override void Awake()
        {
            base.Awake();

            this.Check("viewerPrefab", viewerPrefab != null, LogType.Error);
            this.Check("grid", grid != null, LogType.Error);
        }

         protected void CreateViewers(int count)
        {
            // Zero or negative counts, or an unassigned prefab, add nothing; the grid is not
            // checked here.
            if (count <= 0 || viewerPrefab == null)
            {
                return;
            }

            for (var i = 0; i < count; i++)
			{
                var viewer = Instantiate(viewerPrefab);
                viewer.transform.SetParent(grid.transform);
                viewer.transform.ResetLocal();
                // New instances are appended, so two calls with 3 leave 6 entries; nothing here
                // clears the list.
                viewers.Add(viewer);
            }
        }
    }
}
