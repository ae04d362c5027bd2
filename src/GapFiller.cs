/*
 * Replaces frames whose position jumps too far from the last accepted frame with values
 * interpolated in a straight line between accepted neighbours. Fill walks the positions once and
 * tests each one against a limit built from a rolling mean of accepted motions. It groups rejected
 * frames into runs and passes each closed run to ApplyColdWindowData, which writes the target
 * arrays and marks those frames Inferred. A run closed within minMeanMotionThresholdPeriod frames
 * of its start is held as pending, so a run that follows soon can be filled together with it.
 */
using System;

sealed class GapFiller
{
    static readonly Logger devLogger = new Logger(StringTable.Resolve(1922772510));

    int windowSize;
    System.Collections.Generic.Queue<double> lastMotions;

    double meanMotion;
    double meanMotionThreshold;
    int minMeanMotionThresholdPeriod;

    public GapFiller(int movementHistoryWindow = 30, int minMeanMotionThresholdPeriod = 5)
    {
        this.minMeanMotionThresholdPeriod = minMeanMotionThresholdPeriod;

        this.windowSize = movementHistoryWindow;
        this.lastMotions = new System.Collections.Generic.Queue<double>(movementHistoryWindow);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    bool IsMotionUnexpected(double motion, int period)
    {
        // The limit grows with the number of frames since the last accepted one, so longer
        // dropouts tolerate larger jumps. At 33.3 ms per frame with the starting mean 0.07, period
        // 1 gives about 0.063 + 0.7 = 0.763 and period 2 about 1.463.
        return motion > (this.meanMotionThreshold + (this.meanMotion * 10.0 * period));
    }

    public void Fill(int positionsCount, int stateId, Vector32[] positions, Point2D[] points, Vector32[] targetPositions, Point2D[] targetPoints, TrackingState[] sources, double millisPerFrame)
    {
        this.lastMotions.Clear();
        // This seed only affects frame 1: the first NotifyCurrentMotion call averages over an
        // empty queue and replaces it with that frame's motion.
        this.meanMotion = 0.07; //start with very near zero diff
        this.meanMotionThreshold = 2.1 / millisPerFrame; //empiric

        FillBuffers coldWindowData = new FillBuffers();
        coldWindowData.count = stateId;
        coldWindowData.sourceX = positions;
        coldWindowData.sourceY = points;
        coldWindowData.targetX = targetPositions;
        coldWindowData.targetY = targetPoints;

        Run2 savedColdWindowData = default(Run2);
        Run2 pendingColdWindowData = default(Run2);

        // Frame 0 is taken as accepted without a check. positionsCount must be at least 1, and
        // every array must be at least positionsCount long.
        Vector32 lastPos = positions[0];
        double thisUnexpectedMotion;
        int lastHighBarrierPos = 0;

        // Filling happens only when an accepted frame arrives, so a run still open or pending when
        // the loop ends is left as it is.
        for (int positionIndex = 1; positionIndex < positionsCount; positionIndex++)
        {
            // Distance is measured to the last accepted position, not to the previous frame, so a
            // rejected frame never becomes the reference.
            thisUnexpectedMotion = Vector32.Distance(positions[positionIndex], lastPos);

            if (this.IsMotionUnexpected(thisUnexpectedMotion, positionIndex - lastHighBarrierPos))
            {
                savedColdWindowData.Extend(positionIndex);

                continue;
            }

            lastPos = positions[positionIndex];
            lastHighBarrierPos = positionIndex;

            this.NotifyCurrentMotion(thisUnexpectedMotion);

            if (pendingColdWindowData.IsEmpty())
            {
                if (!savedColdWindowData.IsEmpty())
                {
                    // With the default of 5, a run starting at frame 4 and closed at frame 8 (8 -
                    // 4 = 4) is deferred, while one closed at frame 10 (difference 6) is filled at
                    // once.
                    if (positionIndex - savedColdWindowData.Start() <= this.minMeanMotionThresholdPeriod)
                    {
                        pendingColdWindowData = savedColdWindowData;
                    }
                    else
                    {
                        this.ApplyColdWindowData(ref savedColdWindowData, ref coldWindowData, sources);
                    }

                    savedColdWindowData.Reset();
                }
            }
            else
            {
                // When a new run was collected meanwhile, both runs are filled as one span, from
                // the frame before the deferred run to the end of the new run. The accepted frames
                // between the two runs are overwritten as well.
                if (positionIndex - pendingColdWindowData.Start() > this.minMeanMotionThresholdPeriod)
                {
                    if (savedColdWindowData.IsEmpty())
                    {
                        this.ApplyColdWindowData(ref pendingColdWindowData, ref coldWindowData, sources);
                    }
                    else
                    {
                        this.ApplyColdWindowData(pendingColdWindowData.Start() - 1, savedColdWindowData.End(), ref coldWindowData, sources);

                        savedColdWindowData.Reset();
                    }

                    pendingColdWindowData.Reset();
                }
            }
        }
    }

    void NotifyCurrentMotion(double thisMotion)
    {
        // Until the queue holds windowSize values, the mean is a plain running average; after
        // that, each new value replaces the oldest. Example: window 30, mean 0.10, new 0.40,
        // dropped 0.10 gives 0.10 + 0.30 / 30 = 0.11.
        if (this.lastMotions.Count >= this.windowSize)
        {
            //compute rolling average of motion
            double dequeuedMotion = this.lastMotions.Dequeue();
            this.meanMotion += (thisMotion - dequeuedMotion) / this.windowSize;
        }
        else
        {
            this.meanMotion = ((this.meanMotion * this.lastMotions.Count) + thisMotion) / (this.lastMotions.Count + 1);
        }

        this.lastMotions.Enqueue(thisMotion);
    }

    void ApplyColdWindowData(ref Run2 coldWindowData, ref FillBuffers dstColdWindowData, TrackingState[] sources)
    {
        this.ApplyColdWindowData(coldWindowData.Start() - 1, coldWindowData.End(), ref dstColdWindowData, sources);
    }

    void ApplyColdWindowData(int fromIndex, int toIndex, ref FillBuffers dstColdWindowData, TrackingState[] sources)
    {
        // fromIndex is the accepted frame before the gap and toIndex the accepted frame after it;
        // only frames strictly between them are written. Rejected frames 4 to 6, closed at 7, give
        // from 3, to 7 and width 4, and frame 5 becomes source[3] plus 2/4 of the difference.
        int width = toIndex - fromIndex;
        Vector32 incPos = (dstColdWindowData.sourceX[toIndex] - dstColdWindowData.sourceX[fromIndex]) / (double)width;
        Point2D incPoint = (dstColdWindowData.sourceY[toIndex] - dstColdWindowData.sourceY[fromIndex]) / (double)width;

        for (int insertionOffset = 1; insertionOffset < width; insertionOffset++)
        {
            dstColdWindowData.targetX[fromIndex + insertionOffset] = dstColdWindowData.sourceX[fromIndex] + (incPos * (double)insertionOffset);
            dstColdWindowData.targetY[fromIndex + insertionOffset] = dstColdWindowData.sourceY[fromIndex] + (incPoint * (double)insertionOffset);
            sources[fromIndex + insertionOffset] = TrackingState.Inferred;
        }
    }

    /// <summary>
    /// Half-open frame range: Start is the first rejected frame and End is one past the last one.
    /// The default (0, 0) counts as empty.
    /// </summary>
    struct Run2
    {
        int highStart;
        int lowStart;

        public int Start()
        {
            return this.lowStart;
        }

        void SetStartPosition(int value)
        {
            this.lowStart = value;
        }

        public int End()
        {
            return this.highStart;
        }

        void SetEndPosition(int value)
        {
            this.highStart = value;
        }

        public void Extend(int highIndex)
        {
            if (this.IsEmpty())
            {
                this.SetStartPosition(highIndex);
            }

            this.SetEndPosition(highIndex + 1);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            this.SetEndPosition(0);
            this.SetStartPosition(0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool IsEmpty()
        {
            return this.Start() >= this.End();
        }
    }

    struct FillBuffers
    {
        public int count;
        public Vector32[] sourceX;
        public Point2D[] sourceY;
        public Vector32[] targetX;
        public Point2D[] targetY;
    }
}
