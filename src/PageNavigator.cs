/*
 * Drives a fixed walkthrough of eleven posture feedback pages. A static table of page factories
 * builds each page's view model from one shared AssessmentSession, and the navigation commands
 * move an index through that table. The input properties (Record, TrackingPointsCalc, FeedbackData
 * and the others) must be set before Start, which marks the navigator running and locks them. The
 * session is then created lazily on the first navigation, once the required inputs are present.
 * Each move builds the new page, raises change notifications and command-state refreshes, disposes
 * the old page and updates the progress markers, while a step past either end raises a first- or
 * last-page event instead.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using App.Views;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.Feedback.Properties;
using Gallabex.PostureAssessment;

using PageCreator = System.Func<AssessmentSession, ExerciseItem2>;

#endregion

/// <summary>
/// Creates the feedback data per page and passes it to the visual object.
/// The page sequence is defined by a list (PageCreators) with different lambda functions
/// for the data per page.
/// </summary>
public sealed class PageNavigator : ObservableObject, IDisposable
{
    private readonly IServiceProvider serviceProvider;
    /// <summary>
    /// Optional factory that may be null; it is forwarded unchanged into the AssessmentSession
    /// constructor.
    /// </summary>
    private readonly Func<ExplanationPlayer> contextFactory;
    /// <summary>
    /// Consulted by CanGoToNextPage only while the last page is shown; every earlier page allows
    /// moving forward regardless of this flag.
    /// </summary>
    private bool canPassLastPage;
    private bool canPassFirstPage;
    private string reportTitle;
    private VisualizationStyleSettings visualizationSettings;
    private Record record;
    private TrackingPointEvaluator trackingPointsCalc;
    private AssessmentBundle assessmentBundle;
    private PostureReportBuilder feedbackData;
    /// <summary>
    /// Set by Start and cleared by OnStopped; while it is true, the input properties guarded by
    /// AssertNotRunningYet throw on assignment.
    /// </summary>
    private bool isRunning;
    /// <summary>
    /// False after a forward move and true after a backward one; it is exposed through a notifying
    /// property so bindings can read the direction of the last transition.
    /// </summary>
    private bool nextTransitionInReverseDirection;
    private readonly RelayCommand exitCommand;
    /// <summary>
    /// The invocation list is changed only through the compare-and-swap loops in
    /// AddExitRequestedHandler and RemoveExitRequestedHandler, not through an event declaration.
    /// </summary>
    private EventHandler exitRequested;
    /// <summary>
    /// Index into PageCreators of the page shown, or -1 after Dispose. GoToFirstPage and
    /// GoToLastPage temporarily park it at -1, 1, Count or Count-2 so that one ordinary step lands
    /// on the target page.
    /// </summary>
    private int pageIndex;
    /// <summary>
    /// Created at most once by PrepareVisual3DModelController, then passed to every page factory
    /// call until Dispose releases it.
    /// </summary>
    private AssessmentSession session;
    /// <summary>
    /// The navigator owns this page: a replaced page is disposed in NavigateToNextPage, and the
    /// remaining one is disposed in Dispose.
    /// </summary>
    private ExerciseItem2 currentPage;
    private string nextButtonLabel;
    private readonly RelayCommand nextPageCommand;
    private readonly RelayCommand previousPageCommand;
    private EventHandler lastPageReached;
    private EventHandler firstPageReached;

    /// <summary>
    /// If true, skeleton will be rendered for 3D visualisations
    /// </summary>
    private bool skeletonVisible;

    private string nextButtonLabelOnLastPage;
    private string previousButtonLabelOnFirstPage;
    private readonly RelayCommand toggleSkeletonCommand;
    /// <summary>
    /// Holds one item per PageCreators entry and is built once in the constructor; the list never
    /// changes size, and only each item's IsCurrent flag changes.
    /// </summary>
    private readonly IReadOnlyList<ProgressItem> progressItems;

    /// <summary>
    /// Both navigation commands use predicates that read currentPage and pageIndex, so they report
    /// false until the first page has been built.
    /// </summary>
    public PageNavigator(IServiceProvider serviceProvider, Func<ExplanationPlayer> contextFactory = null)
    {
        this.serviceProvider = serviceProvider;
        this.contextFactory = contextFactory;
        nextPageCommand = new RelayCommand(GoToNextPage, CanGoToNextPage);
        previousPageCommand = new RelayCommand(GoToPreviousPage, CanGoToPreviousPage);

        exitCommand = new RelayCommand(OnStopped, null);

        // Flips the stored flag so that later pages inherit it in NavigateToNextPage, and pushes
        // it onto the current page at once; before any page exists, only the flag changes.
        toggleSkeletonCommand = new RelayCommand(() =>
        {
            skeletonVisible = !skeletonVisible;
            if (currentPage != null)
                currentPage.SkeletonVisible = skeletonVisible;
        }, null);
        // Runs while pageIndex still holds its default 0, so the first progress item starts out
        // marked current before any page exists.
        progressItems = ProgressItemsImpl();
    }


    /// <summary>
    /// Array order is page order, so entry i is shown as page i+1 of eleven. Each factory receives
    /// the shared session and returns a fresh page object. The caption object carries the exercise
    /// id, a draw delegate, an offset style and a label, and the returned page type decides the
    /// page layout.
    /// </summary>
    private static readonly IReadOnlyList<PageCreator> PageCreators = new PageCreator[] // each one determines the data for one page
    {
        a =>
        {
            var f = new ExerciseCaption
            {
                Caption = Resources.PosturalAlignmentCaption,
                SubCaption = Resources.FrontViewSubCaption
            };
            f.SetExerciseId(ExerciseId.StandStillFaceView);
            // The draw delegate's first argument supplies the figure and its second the target
            // rectangle. The final argument is the scale factor: 1 here, and 0.7 or 0.8 on the
            // balance pages.
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetStandingFrontFigure(), 1d));
            f.SetStyle(WeightedOffset.NegX);
            f.SetLabel(StringTable.Resolve(1922820035));

            return new SimplePage(a, f);
        },

        a =>
        {
            var f = new ExerciseCaption
            {
                Caption = Resources.PosturalAlignmentCaption,
                SubCaption = Resources.SideViewSubCaption
            };
            f.SetExerciseId(ExerciseId.StandStillFaceView);
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetStandingSideFigure(), 1d));
            f.SetStyle(WeightedOffset.PosY);
            f.SetLabel(StringTable.Resolve(1922819615));

            // Uses the same exercise id as the front view, but with the side figure, the PosY
            // style and a different page type.
            return new HeightLossViewModel(a, f);
        },

        a =>
        {
            var f = new ExerciseCaption
            {
                Caption = Resources.BalanceTwoLegsCaption,
                SubCaption = Resources.FrontViewSubCaption
            };
            f.SetExerciseId(ExerciseId.StandStillFaceView);
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetBalanceBothLegsFigure(), 0.7));
            f.SetStyle(WeightedOffset.NegXTilt);
            f.SetLabel(StringTable.Resolve(1922819707));

            return new SimplePage(a, f);
        },

        a =>
        {
            var f = new ExerciseCaption
            {
                Caption = Resources.BalanceLeftLegCaption,
                SubCaption = Resources.FrontViewSubCaption
            };
            f.SetExerciseId(ExerciseId.BalanceLeftLeg);
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetBalanceLeftFigure(), 0.7));
            f.SetStyle(WeightedOffset.NegXTilt);
            f.SetLabel(StringTable.Resolve(1922819676));

            return new SimplePage(a, f);
        },

        a =>
        {
            var f = new ExerciseCaption
            {
                Caption = Resources.BalanceRightLegCaption,
                SubCaption = Resources.FrontViewSubCaption
            };
            f.SetExerciseId(ExerciseId.BalanceRightLeg);
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetBalanceRightFigure(), 0.7));
            f.SetStyle(WeightedOffset.NegXTilt);
            f.SetLabel(StringTable.Resolve(1922819774));

            return new SimplePage(a, f);
        },

        a =>
        {
            // comparing right and left
            var f = new ExerciseOverlay
            {
                Caption = Resources.BalanceComparisonCaption,
                SubCaption = Resources.ComparisonSubCaption
            };
            // Overlay pages combine two exercises. SetExerciseId with SetDrawAction handles the
            // right leg, and SetExercise with SetRenderer handles the left, both at scale 0.8, so
            // both figures are drawn for one page.
            f.SetExerciseId(ExerciseId.BalanceRightLeg);
            f.SetExercise(ExerciseId.BalanceLeftLeg);
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetBalanceRightFigure(), 0.8));
            f.SetRenderer((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetBalanceLeftFigure(), 0.8));
            f.SetStyle(WeightedOffset.NegXTilt);
            f.SetLabel(StringTable.Resolve(1922819739));

            return new FrontBackPageSlot(a, f);
        },

        a =>
        {
            var f = new ExerciseCaption
            {
                Caption = Resources.SideBendCaption,
                SubCaption = Resources.FrontViewSubCaption
            };
            f.SetExerciseId(ExerciseId.SideBend);
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetSideBendFigure(), 1d));
            f.SetStyle(WeightedOffset.NegX);
            f.SetLabel(StringTable.Resolve(1922819834));

            return new DifferenceTextViewModel(a, f);
        },

        a =>
        {
            var f = new ExerciseCaption
            {
                Caption = Resources.SquatTwoLegsCaption
            };
            f.SetExerciseId(ExerciseId.Squat);
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetSquatFigure(), 1d));
            f.SetStyle(WeightedOffset.NegX);
            f.SetLabel(StringTable.Resolve(1922819807));

            // The extra offset argument gives this page a second style, PosY, alongside the NegX
            // style set on the caption.
            return new FlipCardView(a, f, WeightedOffset.PosY);
        },

        a =>
        {
            var f = new ExerciseCaption
            {
                Caption = Resources.SquatLeftLegCaption,
                SubCaption = Resources.FrontViewSubCaption
            };
            f.SetExerciseId(ExerciseId.SquatLeft);
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetSquatLeftFigure(), 1d));
            f.SetStyle(WeightedOffset.NegX);
            f.SetLabel(StringTable.Resolve(1922820415));

            return new SimplePage(a, f);
        },

        a =>
        {
            var f = new ExerciseCaption
            {
                Caption = Resources.SquatRightLegCaption,
                SubCaption = Resources.FrontViewSubCaption
            };
            f.SetExerciseId(ExerciseId.SquatRight);
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetSquatRightFigure(), 1d));
            f.SetStyle(WeightedOffset.NegX);
            f.SetLabel(StringTable.Resolve(1922820385));

            return new SimplePage(a, f);
        },

        a =>
        {
            // comparing right and left
            var f = new ExerciseOverlay
            {
                Caption = Resources.SquatComparisonCaption,
                SubCaption = Resources.ComparisonSubCaption
            };
            // Uses the same pairing as the balance comparison, with the right leg as primary and
            // the left as secondary, but draws both at full scale.
            f.SetExerciseId(ExerciseId.SquatRight);
            f.SetExercise(ExerciseId.SquatLeft);
            f.SetDrawAction((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetSquatRightFigure(), 1d));
            f.SetRenderer((r, s) => RenderHelpers.DrawScaledRectangle(s, r.GetSquatLeftFigure(), 1d));
            f.SetStyle(WeightedOffset.NegX);
            f.SetLabel(StringTable.Resolve(1922820361));

            return new FrontBackPageSlot(a, f);
        },
    };


    /// <summary>
    /// Disposes the page before the session that the factories were given. pageIndex returns to -1,
    /// so IsFirstPage and IsLastPage both read false. A second call finds both fields null and does
    /// nothing.
    /// </summary>
    public void Dispose()
    {
        if (currentPage != null)
        {
            currentPage.Dispose();
            currentPage = null;
            pageIndex = -1;
        }

        if (session != null)
        {
            session.Dispose();
            session = null;
        }
    }

    protected IServiceProvider GetServices()
    {
        return serviceProvider;
    }

    public bool CanPassLastPage
    {
        get
        {
            return canPassLastPage;
        }
        set
        {
            // The next command is refreshed because, on the last page, this value is exactly what
            // CanGoToNextPage returns.
            if (SetProperty(value, ref canPassLastPage, StringTable.Resolve(1922820444)))
            {
                nextPageCommand.RaiseCanExecuteChanged();
            }
        }
    }


    public bool CanPassFirstPage
    {
        get
        {
            return canPassFirstPage;
        }
        set
        {
            // Refreshes the previous command, whose predicate returns this value while the first
            // page is shown.
            if (SetProperty(value, ref canPassFirstPage, StringTable.Resolve(1922820422)))
            {
                previousPageCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string ReportTitle
    {
        get
        {
            return reportTitle;
        }
        set => SetProperty(value, ref reportTitle, StringTable.Resolve(1922819991));
    }

    public VisualizationStyleSettings VisualizationSettings
    {
        get
        {
            return visualizationSettings;
        }
        set
        {
            // Like the other input properties, this may only be assigned while the navigator is
            // not running; it is read only when the session is first created.
            AssertNotRunningYet();
            visualizationSettings = value;
        }
    }

    public Record Record
    {
        get
        {
            return record;
        }
        set
        {
            AssertNotRunningYet();
            record = value;
        }
    }

    public TrackingPointEvaluator TrackingPointsCalc
    {
        get
        {
            return trackingPointsCalc;
        }
        set
        {
            AssertNotRunningYet();
            trackingPointsCalc = value;
        }
    }

    public AssessmentBundle AssessmentBundle
    {
        get
        {
            return assessmentBundle;
        }
        set
        {
            AssertNotRunningYet();
            assessmentBundle = value;
        }
    }

    public PostureReportBuilder FeedbackData
    {
        get
        {
            return feedbackData;
        }
        set
        {
            AssertNotRunningYet();
            feedbackData = value;
        }
    }

    public bool IsRunning
    {
        get
        {
            return isRunning;
        }
        private set => SetProperty(value, ref isRunning, StringTable.Resolve(1922820527));
    }

    public bool NextTransitionInReverseDirection
    {
        get
        {
            return nextTransitionInReverseDirection;
        }
        private set => SetProperty(value, ref nextTransitionInReverseDirection, StringTable.Resolve(1922820511));
    }

    /// <summary>
    /// IsRunning is set first so the inputs are frozen before the first navigation builds the
    /// session from them. On a fresh navigator with startAtLastPage true, pageIndex goes 11 to 10
    /// through GoToPreviousPage, so the transition flag ends up true.
    /// </summary>
    public void Start(bool startAtLastPage)
    {
        IsRunning = true;
        if (startAtLastPage)
            GoToLastPage();
        else
            GoToFirstPage();
    }

    public ICommand ExitCommand
    {
        get
        {
            return exitCommand;
        }
    }

    /// <summary>
    /// Retry loop: read the current list, build a combined one, and store it only if the field
    /// still holds what was read. Otherwise CompareExchange returns the newer value and the loop
    /// retries with it.
    /// </summary>
    public void AddExitRequestedHandler(EventHandler handler)
    {
        EventHandler observed = exitRequested;
        EventHandler expected;
        do
        {
            expected = observed;
            var combined = (EventHandler)Delegate.Combine(expected, handler);
            observed = System.Threading.Interlocked.CompareExchange(ref exitRequested, combined, expected);
        } while (!ReferenceEquals(observed, expected));
    }
    /// <summary>
    /// Uses the same retry loop with Delegate.Remove; removing a handler that is not in the list
    /// leaves the list's contents as they were.
    /// </summary>
    public void RemoveExitRequestedHandler(EventHandler handler)
    {
        EventHandler observed = exitRequested;
        EventHandler expected;
        do
        {
            expected = observed;
            var remaining = (EventHandler)Delegate.Remove(expected, handler);
            observed = System.Threading.Interlocked.CompareExchange(ref exitRequested, remaining, expected);
        } while (!ReferenceEquals(observed, expected));
    }


    /// <summary>
    /// Clears IsRunning before raising exitRequested, so the input properties accept assignments
    /// again by the time the handlers run.
    /// </summary>
    protected void OnStopped()
    {
        IsRunning = false;
        ThreadPoolExtensions.RaiseEvent(exitRequested, this);
    }

    private void AssertNotRunningYet()
    {
        if (IsRunning)
            throw new InvalidOperationException(StringTable.Resolve(1922820600));
    }

    /// <summary>
    /// the current page to be shown
    /// </summary>
    public object CurrentPage
    {
        get
        {
            return currentPage;
        }
    }


    public bool IsLastPage
    {
        get
        {
            // With eleven creators this is true only at pageIndex 10; at -1 or at Count it is
            // false.
            return pageIndex == PageCreators.Count - 1;
        }
    }
    public bool IsFirstPage
    {
        get
        {
            return pageIndex == 0;
        }
    }
    public string PageNumberString
    {
        get
        {
            string format = StringTable.Resolve(1922820546);
            // Passes a one-based page number and the total; for example, pageIndex 3 yields the
            // arguments 4 and 11.
            var pageNumber = string.Format(format, pageIndex + 1, PageCreators.Count);

            return pageNumber;
        }
    }

    public string NextButtonLabel
    {
        get
        {
            return nextButtonLabel;
        }
        private set => SetProperty(value, ref nextButtonLabel, StringTable.Resolve(1922820148));
    }

    public ICommand NextPageCommand
    {
        get
        {
            return nextPageCommand;
        }
    }
    public ICommand PreviousPageCommand
    {
        get
        {
            return previousPageCommand;
        }
    }
    /// <summary>
    /// Uses the same compare-and-swap pattern as the exit handlers, applied to lastPageReached; the
    /// three methods that follow repeat it for their own fields.
    /// </summary>
    public void AddLastPageReachedHandler(EventHandler handler)
    {
        EventHandler observed = lastPageReached;
        EventHandler expected;
        do
        {
            expected = observed;
            var combined = (EventHandler)Delegate.Combine(expected, handler);
            observed = System.Threading.Interlocked.CompareExchange(ref lastPageReached, combined, expected);
        } while (!ReferenceEquals(observed, expected));
    }
    public void RemoveLastPageReachedHandler(EventHandler handler)
    {
        EventHandler observed = lastPageReached;
        EventHandler expected;
        do
        {
            expected = observed;
            var remaining = (EventHandler)Delegate.Remove(expected, handler);
            observed = System.Threading.Interlocked.CompareExchange(ref lastPageReached, remaining, expected);
        } while (!ReferenceEquals(observed, expected));
    }
    public void AddFirstPageReachedHandler(EventHandler handler)
    {
        EventHandler observed = firstPageReached;
        EventHandler expected;
        do
        {
            expected = observed;
            var combined = (EventHandler)Delegate.Combine(expected, handler);
            observed = System.Threading.Interlocked.CompareExchange(ref firstPageReached, combined, expected);
        } while (!ReferenceEquals(observed, expected));
    }

    public void RemoveFirstPageReachedHandler(EventHandler handler)
    {
        EventHandler observed = firstPageReached;
        EventHandler expected;
        do
        {
            expected = observed;
            var remaining = (EventHandler)Delegate.Remove(expected, handler);
            observed = System.Threading.Interlocked.CompareExchange(ref firstPageReached, remaining, expected);
        } while (!ReferenceEquals(observed, expected));
    }

    /// <summary>
    /// Despite its name, this builds whichever page pageIndex now points at, so both directions use
    /// it. It needs a non-null session and an index within 0..Count-1, which both callers ensure
    /// before calling.
    /// </summary>
    private void NavigateToNextPage()
    {
        var previousPage = currentPage;
        var page = PageCreators[pageIndex](session);
        page.SkeletonVisible = skeletonVisible;
        // The new page is published before the old one is disposed, so CurrentPage refers to the
        // live page when the notifications below are raised.
        currentPage = page;
        OnPropertyChanged(StringTable.Resolve(1922819865));
        OnPropertyChanged(StringTable.Resolve(1922820126));
        OnPropertyChanged(StringTable.Resolve(1922820109));
        OnPropertyChanged(StringTable.Resolve(1922820219));
        // Both commands are refreshed because IsFirstPage and IsLastPage may have changed along
        // with the index.
        nextPageCommand.RaiseCanExecuteChanged();
        previousPageCommand.RaiseCanExecuteChanged();

        if (previousPage != null)
            previousPage.Dispose();
        // Moves the IsCurrent marker to the item matching the new pageIndex.
        CalcProgress();
    }

    /// <summary>
    /// Ensures a session exists, then advances if there is room. On the last page it does not move:
    /// pageIndex 10 stays 10 and lastPageReached fires. If no session can be built and the index is
    /// not the last, nothing happens.
    /// </summary>
    private void GoToNextPage()
    {
        PrepareVisual3DModelController();
        if (session != null)
        {
            if (!IsLastPage)
            {
                NextTransitionInReverseDirection = false;
                pageIndex++;
                NavigateToNextPage();
                return;
            }
        }

        if (IsLastPage)
            ThreadPoolExtensions.RaiseEvent(lastPageReached, this);
    }

    /// <summary>
    /// Mirror of GoToNextPage. It steps back and flags a reverse transition; at index 0 it stays
    /// put and raises firstPageReached instead.
    /// </summary>
    private void GoToPreviousPage()
    {
        PrepareVisual3DModelController();
        if (session != null)
            if (!IsFirstPage)
            {
                NextTransitionInReverseDirection = true;
                pageIndex--;
                NavigateToNextPage();
                return;
            }
        if (IsFirstPage)
            ThreadPoolExtensions.RaiseEvent(firstPageReached, this);
    }


    /// <summary>
    /// Parks the index one step from page 0 and lets a normal move land there. On a fresh
    /// navigator, -1 plus one step gives 0 as a forward move. With a page shown, 1 minus one step
    /// gives 0 as a reverse move, wherever the navigator was.
    /// </summary>
    protected void GoToFirstPage()
    {
        if (currentPage == null)
        {
            pageIndex = -1; //will be incremented by function which is called below
            GoToNextPage();
        }
        else
        {
            pageIndex = 1;
            GoToPreviousPage();
        }
    }

    /// <summary>
    /// On a fresh navigator, Count (11) minus one step gives 10 as a reverse move. With a page
    /// shown, 9 plus one step gives 10 as a forward move.
    /// </summary>
    protected void GoToLastPage()
    {
        if (currentPage == null)
        {
            pageIndex = PageCreators.Count;
            GoToPreviousPage();
        }
        else
        {
            pageIndex = PageCreators.Count - 2;
            GoToNextPage();
        }
    }


    /// <summary>
    /// Creates the session only when none exists and Record, TrackingPointsCalc and FeedbackData
    /// are all non-null. VisualizationSettings, AssessmentBundle and contextFactory are passed as
    /// they are, even if null, and the session is then reused for every later page.
    /// </summary>
    private void PrepareVisual3DModelController()
    {
        if (session == null && Record != null && TrackingPointsCalc != null && FeedbackData != null)
        {
            session = new AssessmentSession(Record,
                FeedbackData,
                serviceProvider,
                VisualizationSettings,
                TrackingPointsCalc,
                AssessmentBundle,
                contextFactory);
        }
    }

    /// <summary>
    /// Returns false until a page exists. On the last page it returns CanPassLastPage, and in that
    /// case executing the command raises lastPageReached rather than moving.
    /// </summary>
    private bool CanGoToNextPage()
    {
        if (currentPage == null)
            return false;
        if (IsLastPage)
            return CanPassLastPage;

        return true;
    }

    /// <summary>
    /// Returns false until a page exists. On the first page it returns CanPassFirstPage, and in
    /// that case executing the command raises firstPageReached.
    /// </summary>
    private bool CanGoToPreviousPage()
    {
        if (currentPage == null)
            return false;
        if (IsFirstPage)
            return CanPassFirstPage;

        return true;
    }


    public string NextButtonLabelOnLastPage
    {
        get
        {
            return nextButtonLabelOnLastPage;
        }
        set => SetProperty(value, ref nextButtonLabelOnLastPage, StringTable.Resolve(1922819847));
    }

    public string PreviousButtonLabelOnFirstPage
    {
        get
        {
            return previousButtonLabelOnFirstPage;
        }
        set => SetProperty(value, ref previousButtonLabelOnFirstPage, StringTable.Resolve(1922819943));
    }

    /// <summary>
    /// Toggles whether the skeleton is to be rendered in the 3D scenes.
    /// </summary>
    public ICommand ToggleSkeletonCommand
    {
        get
        {
            return toggleSkeletonCommand;
        }
    }


    /// <summary>
    /// Per-page progress marker. After CalcProgress runs with an index in range, exactly one item
    /// has IsCurrent set to true.
    /// </summary>
    public sealed class ProgressItem : ObservableObject
    {
        private bool isCurrent;

        /// <summary>
        /// If true, the related page the progress item represents is the current
        /// selected page, regardless whether it was rendered already or not.
        /// </summary>
        public bool IsCurrent
        {
            get
            {
                return isCurrent;
            }
            set => SetProperty(value, ref isCurrent, StringTable.Resolve(1922820460));
        }
    }

    public IReadOnlyList<ProgressItem> ProgressItems
    {
        get
        {
            return progressItems;
        }
    }

    /// <summary>
    /// Builds one item for each index from 0 to Count-1, in page order.
    /// </summary>
    private IReadOnlyList<ProgressItem> ProgressItemsImpl()
    {
        var indices = Enumerable.Range(0, PageCreators.Count);
        var items = indices.Select(ProgressItemsCreate).ToList().AsReadOnly();

        return items;
    }

    /// <summary>
    /// Needs to be called when the current page changes.
    /// </summary>
    private void CalcProgress()
    {
        // Writes every item, clearing the old marker and setting the new one; with pageIndex
        // outside 0..Count-1, all items end up false.
        for (int i = 0; i < ProgressItems.Count; i++)
        {
            ProgressItems[i].IsCurrent = i == pageIndex;
        }
    }

    /// <summary>
    /// Called only while the list is built in the constructor, where pageIndex is 0, so only item 0
    /// starts out true.
    /// </summary>
    private ProgressItem ProgressItemsCreate(int index)
    {
        var item = new ProgressItem();
        item.IsCurrent = index == pageIndex;
        return item;
    }
}
