/*
 * Extends an exercise item with a second posture scene and a second image, both built from the
 * view's second exercise. The constructor looks up that exercise in the session record, prepares
 * the scene from the session's storage and record, starts a frame player on it and renders the
 * image once. Skeleton visibility and content updates go to both the base item and the second
 * scene. Disposal releases the player, then the scene, then the base.
 */
using System.Windows.Media;

namespace App.Views
{
    /// <summary>
    /// Exercise item that additionally holds a posture view scene and an image.
    /// </summary>
    internal class PageSlot : ExerciseItem2
    {
        private readonly PostureFramePlayer _framePlayer;
        private readonly PostureViewScene _pageView;
        private readonly ImageSource _otherImageSource;
        private readonly bool _otherIsEasyMode;

        /// <summary>
        /// The page view shows the view's second exercise, set up like the item's own scene.
        /// </summary>
        protected PageSlot(AssessmentSession session, IExerciseView view) : base(session, view)
        {
            // The second exercise id comes from the view, so this record can differ from the one
            // the base item shows.
            ExerciseRecord exercise = session.GetRecord().FindExercise(view.GetSecondExerciseId());
            _otherIsEasyMode = exercise.GetExerciseMode() == Gallabex.BaseDataTypes.ExerciseMode.Easy;
            // The scene is set up with settings before the record is loaded, and the frame player
            // is only created once both are in place.
            _pageView = new PostureViewScene();
            _pageView.ApplySettings(session.GetStorage());
            _pageView.LoadRecord(session.GetRecord());
            _framePlayer = RenderHelpers.CreateFrameSession(_pageView, exercise, session);
            // The drawing action runs once here with the session's data source, so the image does
            // not follow later data changes.
            _otherImageSource = RenderHelpers.CreateDrawingImage(dc => view.GetSecondDrawAction()(session.GetDataSource(), dc));
        }

        protected PostureViewScene GetPageView()
        {
            return _pageView;
        }

        public ImageSource OtherImageSource
        {
            get
            {
                return _otherImageSource;
            }
        }

        public bool OtherIsEasyMode
        {
            get
            {
                return _otherIsEasyMode;
            }
        }

        public override bool SkeletonVisible
        {
            set
            {
                base.SkeletonVisible = value;
                // The value is passed on to the base first and then to the second scene, so the
                // skeleton shows or hides in both at once.
                GetPageView().SkeletonVisible = value;
            }
        }

        /// <summary>
        /// The overlay state goes to the base item and the scene state only to the second scene.
        /// </summary>
        public void UpdateContent(SceneInputState overlayState, SceneInputState sceneState)
        {
            ApplyOverlay(overlayState);
            GetPageView().Initialize(sceneState);
        }

        public override void Dispose()
        {
            // The player is released before the scene it plays into, and the base is disposed
            // last.
            _framePlayer?.Dispose();
            GetPageView().Dispose();
            base.Dispose();
        }
    }
}
