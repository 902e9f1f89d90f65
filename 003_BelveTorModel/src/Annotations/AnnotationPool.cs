/*
 * Recycles point annotation controls so that no more than 1000 exist at once. A request reuses a
 * hidden control from the free queue when one is waiting. Otherwise it creates a new one while
 * fewer than 1000 are in use, and it returns null once that cap is reached. Releasing hides every
 * used control and returns it to the free queue, so controls are released all together.
 */
using System.Collections.Generic;
using BelveTor.Model.Annotations.UserControls;

namespace BelveTor.Model.Annotations {
    public class AnnotationPool
    {
        /// <summary>
        /// New controls are created only when the free queue is empty, so free plus used never
        /// exceeds this cap.
        /// </summary>
        private static readonly int MAXIMUM_DISPLAYED_POINT_ANNOTATIONS = 1000;

        private readonly Queue<PointAnnotationUserControl> _PointAnnotationFreePool = new Queue<PointAnnotationUserControl>();
        private readonly Queue<PointAnnotationUserControl> _PointAnnotationUsedPool = new Queue<PointAnnotationUserControl>();

        public PointAnnotationUserControl RequestPointAnnnotationEntry(AnnotationEntryPoint annotationEntryPoint) {
            if (_PointAnnotationFreePool.Count > 0) {
                PointAnnotationUserControl pointAnnotation = _PointAnnotationFreePool.Dequeue();
                pointAnnotation.Show(annotationEntryPoint);
                _PointAnnotationUsedPool.Enqueue(pointAnnotation);
                return pointAnnotation;

            }
            else if (_PointAnnotationUsedPool.Count < MAXIMUM_DISPLAYED_POINT_ANNOTATIONS) {
                PointAnnotationUserControl pointAnnotation = new PointAnnotationUserControl(annotationEntryPoint);
                pointAnnotation.Show(annotationEntryPoint);
                _PointAnnotationUsedPool.Enqueue(pointAnnotation);
                return pointAnnotation;
            }
            else {
                // Callers must handle null when the cap is reached.
                return null;
            }
        }

        public void ReleaseAllEntries() {
            //Move all used annotations into free annotations
            PointAnnotationUserControl pointAnnotation = null;
            while (_PointAnnotationUsedPool.Count > 0) {
                pointAnnotation = _PointAnnotationUsedPool.Dequeue();
                // The control is hidden here and stays hidden until the next Show reassigns it.
                pointAnnotation.Hide();
                _PointAnnotationFreePool.Enqueue(pointAnnotation);
            }

        }
    }
}
