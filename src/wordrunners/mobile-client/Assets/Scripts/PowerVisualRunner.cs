/*
 * Plays the client-side visuals for champion powers: the selection steps of a multi-step power,
 * and a finished power move. PowerVisualRunner looks up a coroutine by the type code of a move or
 * step and runs it on the page's coroutine host. It then reports back to the page and to the
 * active ChampPower so the power can advance. Handlers take no arguments; they read the shared
 * currentStep and powerMove fields, so those must be assigned before a handler starts. Two custom
 * yield instructions at the end play an Animator state and hold a coroutine until that state
 * returns to idle, or until a clamped clip reaches its end.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// A plain class, not a component, so its coroutines are mostly started through
/// page.StartCoroutine.
/// </summary>
public class PowerVisualRunner
{
    /// <summary>
    /// Hosts the coroutines and supplies the animators, champion anchors, score label and last
    /// refreshed game used by the handlers.
    /// </summary>
    InGamePage page;
    /// <summary>
    /// Power whose step callbacks are invoked when a transition finishes. It must be set through
    /// SetAnimatingPower before any Transition or Jump call, since those methods dereference it
    /// without a null check.
    /// </summary>
    ChampPower animatingPower;
    /// <summary>
    /// Step whose pre, post or cancel animation is looked up; the step handlers cast this field
    /// instead of taking a parameter.
    /// </summary>
    PowerStepBase currentStep;
    /// <summary>
    /// Move last passed to AnimatePowerMove. Each move handler casts it to its own type and does
    /// nothing if the cast fails.
    /// </summary>
    Move powerMove;

    /// <summary>
    /// Maps a type code to a coroutine factory. The factory is invoked on each run, so every run
    /// gets a fresh enumerator; a type code without an entry plays nothing.
    /// </summary>
    Dictionary<string, Func<IEnumerator>> moveAnimations = new Dictionary<string, Func<IEnumerator>>();
    Dictionary<string, Func<IEnumerator>> preStepAnimations = new Dictionary<string, Func<IEnumerator>>();
    Dictionary<string, Func<IEnumerator>> postStepAnimations = new Dictionary<string, Func<IEnumerator>>();
    /// <summary>
    /// Played when backing out of a step. The three selection steps that show the champion with a
    /// scrim on entry hide it again here.
    /// </summary>
    Dictionary<string, Func<IEnumerator>> cancelStepAnimations = new Dictionary<string, Func<IEnumerator>>();

    /// <summary>
    /// Registers handlers under the static TypeCode of each move and step class. Lookups later use
    /// the instance's GetTypeCode, so the two must agree for a handler to fire.
    /// </summary>
    public PowerVisualRunner(InGamePage _page)
    {
        page = _page;
        // Moves
        moveAnimations[HighlightPlayableTilesMove.TypeCode] = AnimateWordVisionMove;
        moveAnimations[WildCardMove.TypeCode] = AnimateWildCardMove;
        moveAnimations[SwapTileMove.TypeCode] = AnimateSwapMove;
        moveAnimations[HintBestPlayMove.TypeCode] = AnimateHintBestPlayMove;
        moveAnimations[BoosterMove.TypeCode] = AnimateBoosterMove;
        moveAnimations[ShootForTheStarsMove.TypeCode] = AnimateShootForTheStarsMove;
        moveAnimations[BestWordSlowRevealMove.TypeCode] = AnimateBestWordSlowRevealMove;
        moveAnimations[PassTurnForPointsMove.TypeCode] = AnimatePassTurnForPointsMove;
        moveAnimations[BoardGrowthMove.TypeCode] = AnimateBoardGrowthMove;

        // Pre Step
        preStepAnimations[WildCardSelectTileStep.TypeCode] = PreWildcardStep;
        cancelStepAnimations[WildCardSelectTileStep.TypeCode] = CancelWildcardStep;

        preStepAnimations[SwapFreeTileSelect.TypeCode] = PreFreeSwapStep;
        cancelStepAnimations[SwapFreeTileSelect.TypeCode] = CancelFreeSwapStep;

        preStepAnimations[BoosterSelectTileStep.TypeCode] = PreBoosterSelectTileStep;
        cancelStepAnimations[BoosterSelectTileStep.TypeCode] = CancelBoosterSelectTileStep;
    }

    /// <summary>
    /// Keeps only the latest power; a power that is still set is replaced without any callback to
    /// it.
    /// </summary>
    public void SetAnimatingPower(ChampPower power)
    {
        if (animatingPower != null)
        {
            // for now we assume it already finished. Anything coming in while we did something else
        }

        animatingPower = power;
    }

    /// <summary>
    /// Clears both fields so no later animation reports to a finished power. A Transition or Jump
    /// call after this needs SetAnimatingPower first.
    /// </summary>
    public void PowerCompleted()
    {
        animatingPower = null;
        currentStep = null;
    }

    // When you want to make the technical move and display visuals while awaiting input
    public IEnumerator AnimatePowerMove(Move move)
    {
        // Stored before the lookup so the handler, which takes no parameters, can read it.
        powerMove = move;
        string key = move.GetTypeCode();
        // With no entry for the type code the coroutine ends at once and the caller continues
        // immediately.
        if (moveAnimations.ContainsKey(key))
            yield return page.StartCoroutine(moveAnimations[key]());
    }

    /// <summary>
    /// Plays the outgoing step's post animation, swaps in next, plays its pre animation, then
    /// notifies the page and the power. The post animation must run before currentStep is replaced,
    /// because RunPostStepAnim reads that field. A null next plays only the outgoing animation
    /// before notifying.
    /// </summary>
    public IEnumerator TransitionToNextStep(PowerStepBase next)
    {
        if (currentStep != null)
            yield return page.StartCoroutine(RunPostStepAnim());

        // From here on the Run methods and the step handlers see the new step.
        currentStep = next;

        if (currentStep != null)
            yield return page.StartCoroutine(RunPreStepAnim());
        // Notifications come only after both animations complete, so the power is told to advance
        // only once the visuals are done.
        page.OnPowerAnimFinished();
        animatingPower.NextStepAnimComplete();
    }

    /// <summary>
    /// Mirrors TransitionToNextStep for going back. The current step plays its cancel animation,
    /// such as hiding the champion and scrim, instead of its post animation. Then prev plays its
    /// pre animation and PreviousStepAnimComplete is called.
    /// </summary>
    public IEnumerator TransitionToPreviousStep(PowerStepBase prev)
    {
        if (currentStep != null)
            yield return page.StartCoroutine(RunCancelStepAnim());

        currentStep = prev;

        if (currentStep != null)
            yield return page.StartCoroutine(RunPreStepAnim());

        page.OnPowerAnimFinished();

        animatingPower.PreviousStepAnimComplete();
    }

    /// <summary>
    /// Sets the step directly without any exit animation for the step being left, then plays only
    /// the new step's pre animation. jumpIndex is not used here; it is handed unchanged to
    /// JumpStepAnimComplete.
    /// </summary>
    public IEnumerator JumpToStep(PowerStepBase step, int jumpIndex)
    {
        currentStep = step;
        if (currentStep)
            yield return page.StartCoroutine(RunPreStepAnim());

        page.OnPowerAnimFinished();
        animatingPower.JumpStepAnimComplete(jumpIndex);
    }

    /// <summary>
    /// These three Run methods call GetTypeCode on currentStep without a check, so it must be
    /// non-null. The transition methods test that before calling.
    /// </summary>
    public IEnumerator RunPreStepAnim()
    {
        string key = currentStep.GetTypeCode();
        if (preStepAnimations.ContainsKey(key))
            yield return page.StartCoroutine(preStepAnimations[key]());
    }

    public IEnumerator RunPostStepAnim()
    {
        string key = currentStep.GetTypeCode();
        if (postStepAnimations.ContainsKey(key))
            yield return page.StartCoroutine(postStepAnimations[key]());
    }

    public IEnumerator RunCancelStepAnim()
    {
        string key = currentStep.GetTypeCode();
        if (cancelStepAnimations.ContainsKey(key))
            yield return page.StartCoroutine(cancelStepAnimations[key]());
    }

    /// <summary>
    /// The first shared entry sequence of the selection steps. It anchors the power champion at x
    /// 0, sets its animator to the local champion's number, and starts its power animation. It then
    /// waits on the page's own animator to show the champion with a scrim. If currentStep is not
    /// the expected type, nothing plays.
    /// </summary>
    IEnumerator PreWildcardStep()
    {
        WildCardSelectTileStep wildcard = currentStep as WildCardSelectTileStep;
        if (wildcard)
        {
            page.SetPowerChampXAnchor(0f);
            // PowerProgress starts at 0 here; the matching move handler later raises it to 1.
            Animator animator = page.GetPowerChamp().GetAnimator();
            if (animator != null)
            {
                animator.SetInteger("PowerType", page.GetLastRefreshedGame().LocalPlayer.Champ.champNumber);
                animator.SetInteger("PowerProgress", 0);
            }
            page.PlayChampPowerAnim();
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "ShowPowerChampWithScrim");
        }
    }

    /// <summary>
    /// Same sequence as PreWildcardStep, for the free swap selection step.
    /// </summary>
    IEnumerator PreFreeSwapStep()
    {
        SwapFreeTileSelect swap = currentStep as SwapFreeTileSelect;
        if (swap)
        {
            page.SetPowerChampXAnchor(0f);
            Animator animator = page.GetPowerChamp().GetAnimator();
            if (animator != null)
            {
                animator.SetInteger("PowerType", page.GetLastRefreshedGame().LocalPlayer.Champ.champNumber);
                animator.SetInteger("PowerProgress", 0);
            }
            page.PlayChampPowerAnim();
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "ShowPowerChampWithScrim");
        }
    }

    /// <summary>
    /// Same sequence again, for the booster tile selection step.
    /// </summary>
    IEnumerator PreBoosterSelectTileStep()
    {
        BoosterSelectTileStep booster = currentStep as BoosterSelectTileStep;
        if (booster)
        {
            page.SetPowerChampXAnchor(0f);
            Animator animator = page.GetPowerChamp().GetAnimator();
            if (animator != null)
            {
                animator.SetInteger("PowerType", page.GetLastRefreshedGame().LocalPlayer.Champ.champNumber);
                animator.SetInteger("PowerProgress", 0);
            }
            page.PlayChampPowerAnim();
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "ShowPowerChampWithScrim");
        }
    }

    /// <summary>
    /// Undoes the pre step animation by hiding the champion and scrim, waiting until the clamped
    /// hide clip finishes.
    /// </summary>
    IEnumerator CancelWildcardStep()
    {
        if (currentStep as WildCardSelectTileStep)
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePowerChampWithScrim");
    }

    IEnumerator CancelFreeSwapStep()
    {
        if (currentStep as SwapFreeTileSelect)
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePowerChampWithScrim");
    }

    IEnumerator CancelBoosterSelectTileStep()
    {
        if (currentStep as BoosterSelectTileStep)
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePowerChampWithScrim");
    }

    /// <summary>
    /// Shows word vision at the board point under the pointer, using the first
    /// HighlightPlayableTilesEffect on the local player.
    /// </summary>
    IEnumerator AnimateWordVisionMove()
    {
        HighlightPlayableTilesMove wordVision = powerMove as HighlightPlayableTilesMove;
        if (wordVision != null)
        {
            Vector3 dropPos = Input.mousePosition;
            Ray ray = BoardMechanic.Instance.boardVisualCreation.BoardCamera.boardCam.ScreenPointToRay(dropPos);
            // Intersects the camera ray with the plane z = 0, since the distance t solves origin.z
            // + t*direction.z = 0. For origin z -10 and direction z 0.5, t is 20 and the point
            // lands at z 0.
            Vector3 boardPt = ray.GetPoint(-ray.origin.z / ray.direction.z);

            HighlightPlayableTilesEffect highlight = null;
            // The loop stops at the first matching effect. If none matches, highlight stays null
            // and nothing is shown.
            foreach (Effect eff in page.GetLastRefreshedGame().LocalPlayer.ActiveEffects)
            {
                highlight = eff as HighlightPlayableTilesEffect;
                if (highlight != null)
                    break;
            }

            if (highlight != null)
            {
                // The shadow fade is started but not awaited, so it runs alongside the word vision
                // visuals.
                page.StartCoroutine(page.FadeOutActivityShadow(0.3f));
                yield return page.StartCoroutine(BoardMechanic.Instance.boardVisualCreation.DisplayWordVisionVisuals(boardPt, highlight));
            }
        }
    }

    /// <summary>
    /// Flies the chosen rack tile next to the power champion and plays its blank conversion. It
    /// then flies the tile back and hides the scrim, and outside tutorials the champion too.
    /// </summary>
    IEnumerator AnimateWildCardMove()
    {
        WildCardMove wildcard = powerMove as WildCardMove;
        if (wildcard != null)
        {
            UIRackTile tile = BoardMechanic.Instance.boardVisualCreation.BoardRack.GetRackTileForRackIndex(wildcard.RackIndex);
            Vector3 startPos = tile.transform.position;
            Vector3 startScale = tile.transform.localScale;

            RectTransform champRect = page.GetPowerChampRect();
            Vector3 champPos = champRect.transform.position;

            float scale = UIManager.Instance.transform.localScale.x;

            // Offsets are multiplied by the UI root's x scale so they follow the canvas scale.
            // With scale 0.5 and a champion rect 600 wide, the tile ends 0.5*(300-130)=85 right of
            // and 200 below the champion, keeping its own z.
            Vector3 endPos = new Vector3(champPos.x + scale * (champRect.rect.width / 2f - 130f), champPos.y - scale * 400f, startPos.z);
            // Started on the tile and not awaited, so the animator wait below overlaps the 0.6
            // second flight. Without an animator there is no wait, and the conversion starts while
            // the tile is still moving.
            tile.StartCoroutine(UIUtils.MoveObjectTo(tile.gameObject, endPos, 0.6f));

            Animator animator = page.GetPowerChamp().GetAnimator();
            if (animator != null)
            {
                animator.SetInteger("PowerProgress", 1); // Biggie's tap animation
                yield return new WaitForSeconds(2f);
            }

            // Set before the clip starts, so RackTileAnimationEffectEvents already holds the value
            // once ConvertToBlank plays.
            tile.GetComponent<RackTileAnimationEffectEvents>().currentChampPowerActive = ChampName.Alice;
            tile.animator.Play("ConvertToBlank"); // This runs its own Tile tap animation

            yield return new WaitForSeconds(1.5f); // Wait for tile tap animation to finish
            yield return page.StartCoroutine(UIUtils.MoveObjectTo(tile.gameObject, startPos, 0.3f));

            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HideRackScrim");
            // In tutorial games the champion stays on screen after the rack scrim hides.
            if (!wildcard.Game.IsTutorialGame)
            {
                yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePowerChamp");
            }

            page.GetLastRefreshedGame().LocalPlayer.TryRefreshWordVision();
        }
    }

    IEnumerator AnimateSwapMove()
    {
        SwapTileMove swap = powerMove as SwapTileMove;
        // Only a swap with a PowerNumber of 0 or more gets the free swap animation; -1, for
        // example, plays nothing.
        if (swap != null && swap.PowerNumber >= 0)
        {
            yield return page.StartCoroutine(AnimateFreeSwapMove());
        }
    }

    IEnumerator AnimateFreeSwapMove()
    {
        SwapTileMove swap = powerMove as SwapTileMove;
        if (swap != null)
        {
            Animator animator = page.GetPowerChamp().GetAnimator();
            if (animator != null)
            {
                animator.SetInteger("PowerProgress", 1); // Benedict's Play bubbles
                yield return new WaitForSeconds(1f);
            }

            // The rack comes from GameManager's current playing game, not from the page's last
            // refreshed game used elsewhere in this class.
            Rack rack = GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Rack;
            yield return page.StartCoroutine(BoardMechanic.Instance.boardVisualCreation.BoardRack.AnimateFreeTileSwap(swap.LetterIndexes, rack));

            // Outside tutorials the champion and scrim hide together. In tutorials only the rack
            // scrim hides and the champion remains.
            if (!swap.Game.IsTutorialGame)
            {
                yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePowerChampWithScrim");
            }
            else
            {
                yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HideRackScrim");
            }

            page.GetLastRefreshedGame().LocalPlayer.TryRefreshWordVision();
        }
    }

    /// <summary>
    /// Computes the best play and places the champion by the word's horizontal position. It then
    /// zooms the board camera on the word's midpoint, plays the effect's reveal, and hides the
    /// champion outside tutorials.
    /// </summary>
    IEnumerator AnimateHintBestPlayMove()
    {
        HintBestPlayMove solveMystery = powerMove as HintBestPlayMove;
        if (solveMystery != null)
        {
            HintBestPlayEffect bestPlayEffect = null;
            foreach (Effect eff in page.GetLastRefreshedGame().LocalPlayer.ActiveEffects)
            {
                bestPlayEffect = eff as HintBestPlayEffect;
                if (bestPlayEffect != null)
                    break;
            }

            if (bestPlayEffect != null)
            {
                // WaitUntil polls HasComputed once per frame, so range is read only after
                // computation has finished.
                bestPlayEffect.Compute(null);
                yield return new WaitUntil(() => bestPlayEffect.HasComputed);

                WordRange wordRange = bestPlayEffect.range;

                // Only the first and last coordinates are used, which needs at least one
                // coordinate; a one-tile word uses the same tile twice. Item1 indexes the outer
                // gameBoard array and Item2 the inner one.
                System.Tuple<int, int> coord1 = wordRange.Coordinates[0];
                System.Tuple<int, int> coord2 = wordRange.Coordinates[wordRange.Coordinates.Count - 1];

                Vector3 positionFirst = BoardMechanic.Instance.boardVisualCreation.gameBoard[coord1.Item1][coord1.Item2].transform.position;
                Vector3 positionLast = BoardMechanic.Instance.boardVisualCreation.gameBoard[coord2.Item1][coord2.Item2].transform.position;
                // Midpoint of the word's end tiles: for ends at x -3 and x 1 the camera centers at
                // x -1.
                Vector3 position = (positionFirst + positionLast) / 2f;

                // A word whose first tile lies left of x -2 anchors the champion at 1, otherwise
                // at 0. A first tile at x -3 gives 1; one at x 0 gives 0.
                if (positionFirst.x < -2f)
                    page.SetPowerChampXAnchor(1f);
                else
                    page.SetPowerChampXAnchor(0f);

                Animator animator = page.GetPowerChamp().GetAnimator();
                if (animator != null)
                {
                    animator.SetInteger("PowerType", page.GetLastRefreshedGame().LocalPlayer.Champ.champNumber);
                    animator.SetInteger("PowerProgress", 0);
                }
                page.PlayChampPowerAnim();
                yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "ShowPowerChamp");

                yield return new WaitForSeconds(1.5f);
                // The zoom call does not yield here; the reveal starts only after the fixed two
                // second wait that follows.
                BoardMechanic.Instance.boardVisualCreation.BoardCamera.ZoomCameraCenterOn(position, 1.5f, 2.5f);

                yield return new WaitForSeconds(2f);
                yield return page.StartCoroutine(bestPlayEffect.AnimateEffect());
                yield return new WaitForSeconds(2.5f);

                if (!solveMystery.Game.IsTutorialGame)
                {
                    yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePowerChamp");
                }
            }
        }
    }

    IEnumerator AnimateBoosterMove()
    {
        BoosterMove booster = powerMove as BoosterMove;
        if (booster != null)
        {
            int index = booster.RackIndex;
            UIRackTile tile = BoardMechanic.Instance.boardVisualCreation.BoardRack.GetRackTileForRackIndex(index);
            Vector3 curPos = tile.transform.position;
            Vector3 endPos = new Vector3(Screen.width / 2, page.GetFooterHeight(), curPos.z);

            page.StartCoroutine(UIUtils.MoveObjectTo(tile.gameObject, endPos, 0.6f));
            yield return new WaitForSeconds(0.6f);

            yield return new PlayAndWaitForAnimation(tile.animator, "ApplyPointBooster");

            yield return page.StartCoroutine(UIUtils.MoveObjectTo(tile.gameObject, curPos, 0.6f));
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePowerChampWithScrim");
        }
    }

    /// <summary>
    /// Same flow as AnimateHintBestPlayMove, but with a ShootForTheStarsEffect. The champion's
    /// animator parameters are not set and PlayChampPowerAnim is not called. The zoom uses 3
    /// instead of 1.5, and the champion hides in tutorial games as well.
    /// </summary>
    IEnumerator AnimateShootForTheStarsMove()
    {
        ShootForTheStarsMove starsMove = powerMove as ShootForTheStarsMove;
        if (starsMove != null)
        {
            ShootForTheStarsEffect starsEffect = null;
            foreach (Effect eff in page.GetLastRefreshedGame().LocalPlayer.ActiveEffects)
            {
                starsEffect = eff as ShootForTheStarsEffect;
                if (starsEffect != null)
                    break;
            }

            if (starsEffect != null)
            {
                starsEffect.Compute(null);
                yield return new WaitUntil(() => starsEffect.HasComputed);

                WordRange wordRange = starsEffect.range;

                System.Tuple<int, int> coord1 = wordRange.Coordinates[0];
                System.Tuple<int, int> coord2 = wordRange.Coordinates[wordRange.Coordinates.Count - 1];

                Vector3 positionFirst = BoardMechanic.Instance.boardVisualCreation.gameBoard[coord1.Item1][coord1.Item2].transform.position;
                Vector3 positionLast = BoardMechanic.Instance.boardVisualCreation.gameBoard[coord2.Item1][coord2.Item2].transform.position;
                Vector3 position = (positionFirst + positionLast) / 2f;

                if (positionFirst.x < -2f)
                    page.SetPowerChampXAnchor(1f);
                else
                    page.SetPowerChampXAnchor(0f);

                yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "ShowPowerChamp");

                BoardMechanic.Instance.boardVisualCreation.BoardCamera.ZoomCameraCenterOn(position, 3f, 2.5f);

                yield return new WaitForSeconds(1f);
                yield return page.StartCoroutine(starsEffect.AnimateEffect());
                yield return new WaitForSeconds(0.5f);
                yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePowerChamp");
            }
        }
    }

    /// <summary>
    /// Same effect lookup and champion placement as AnimateHintBestPlayMove, but without a camera
    /// zoom and with shorter waits around the reveal.
    /// </summary>
    IEnumerator AnimateBestWordSlowRevealMove()
    {
        BestWordSlowRevealMove bestMove = powerMove as BestWordSlowRevealMove;
        if (bestMove != null)
        {
            HintBestPlayEffect bestPlay = null;
            foreach (Effect eff in page.GetLastRefreshedGame().LocalPlayer.ActiveEffects)
            {
                bestPlay = eff as HintBestPlayEffect;
                if (bestPlay != null)
                    break;
            }

            if (bestPlay != null)
            {
                bestPlay.Compute(null);
                yield return new WaitUntil(() => bestPlay.HasComputed);

                WordRange wordRange = bestPlay.range;

                System.Tuple<int, int> coord1 = wordRange.Coordinates[0];
                System.Tuple<int, int> coord2 = wordRange.Coordinates[wordRange.Coordinates.Count - 1];

                Vector3 positionFirst = BoardMechanic.Instance.boardVisualCreation.gameBoard[coord1.Item1][coord1.Item2].transform.position;
                Vector3 positionLast = BoardMechanic.Instance.boardVisualCreation.gameBoard[coord2.Item1][coord2.Item2].transform.position;
                Vector3 position = (positionFirst + positionLast) / 2f;

                if (positionFirst.x < -2f)
                    page.SetPowerChampXAnchor(1f);
                else
                    page.SetPowerChampXAnchor(0f);

                Animator animator = page.GetPowerChamp().GetAnimator();
                if (animator != null)
                {
                    animator.SetInteger("PowerType", page.GetLastRefreshedGame().LocalPlayer.Champ.champNumber);
                    animator.SetInteger("PowerProgress", 0);
                }

                page.PlayChampPowerAnim();
                yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "ShowPowerChamp");

                yield return new WaitForSeconds(2.2f);
                yield return page.StartCoroutine(bestPlay.AnimateEffect());
                yield return new WaitForSeconds(0.5f);

                // The champion stays up only in a tutorial game whose best play has exactly one
                // tile; any other combination hides it.
                if (!bestMove.Game.IsTutorialGame || bestPlay.TileCount != 1)
                {
                    yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePowerChamp");
                }
            }
        }
    }

    /// <summary>
    /// Shows and hides the champion and floats the bubble up. It then reveals the player champion
    /// while the score label counts up by the move's points.
    /// </summary>
    IEnumerator AnimatePassTurnForPointsMove()
    {
        PassTurnForPointsMove pointPass = powerMove as PassTurnForPointsMove;
        if (pointPass != null)
        {
            page.SetPowerChampXAnchor(0f);

            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "ShowPowerChamp");
            yield return new WaitForSeconds(0.5f);

            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePowerChampOnly");
            yield return page.StartCoroutine(page.FloatUpBubble(2f));

            // The start value is parsed from the label's current text, so the label must hold a
            // plain integer; otherwise int.Parse throws a FormatException.
            int score = int.Parse(page.GetLocalScoreLabel().text);
            CoroutineContainer anims = new CoroutineContainer(page, CoroutineContainer.Type.Concurrent);
            anims.AddCoroutine(new PlayAndWaitForClampedAnimation(page.GetAnimator(), "RevealPlayerChamp"));
            // Ticks from the current score to score plus Points, for example 120 to 135 for 15
            // points. WaitForAll resumes only when both the tick and the reveal are done.
            anims.AddCoroutine(UIUtils.TickUpNumberTextField(page.GetLocalScoreLabel(), score, score + pointPass.Points, 25f, 0.3f, 1.6f, false));

            yield return anims.WaitForAll();
        }
    }

    /// <summary>
    /// Swaps the player champion for the power champion container and visits each growth tile in
    /// order to start its emission. It then converts every tile with a short stagger and restores
    /// the champions and the board lighting.
    /// </summary>
    IEnumerator AnimateBoardGrowthMove()
    {
        BoardGrowthMove growthMove = powerMove as BoardGrowthMove;
        if (growthMove != null)
        {
            // Zoom the camera out to fit the board
            BoardMechanic.Instance.boardVisualCreation.BoardCamera.ZoomCameraCenterOn(Vector3.zero, 1f, 0.5f);

            // Slide the main champ off screen
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "ShowChampContainer");
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HidePlayerChamp");

            // Slide and reveal the power champ bubbles across the top
            Animator animator = page.GetPowerChamp().GetAnimator();
            if (animator != null)
            {
                animator.SetInteger("PowerType", page.GetLastRefreshedGame().LocalPlayer.Champ.champNumber);
                animator.SetInteger("PowerProgress", 0);
            }
            page.PlayChampPowerAnim();

            page.SetPowerChampXAnchor(0.1f);

            RectTransform container = page.GetPowerChampContainer();

            Vector3 startLocalPos = container.transform.localPosition;
            // Raises the container 1000 local units; startLocalPos keeps the original local spot
            // for the final return.
            yield return page.StartCoroutine(UIUtils.MoveObjectToLocal(container.gameObject, new Vector3(startLocalPos.x, startLocalPos.y + 1000f, startLocalPos.z), 0.5f));

            yield return new WaitForSeconds(2f);

            BoardMechanic.Instance.boardVisualCreation.ActivateDarkenCircle(0.7f);
            page.StartCoroutine(page.FadeOutActivityShadow(0.5f));
            yield return new WaitForSeconds(0.5f);

            List<BoardGrowthInfo> info = growthMove.Growths;
            // Captured after the raise, so the first return below goes back to the raised spot,
            // not to the original one.
            Vector3 startPos = container.transform.position;

            foreach (BoardGrowthInfo growth in info)
            {
                BoardTile tile = BoardMechanic.Instance.boardVisualCreation.GetBoardTile(growth.row, growth.column);

                // Converts the tile's world position to board camera screen pixels and moves the
                // container there, keeping its own z. Each move is awaited, so tiles are visited
                // one at a time in list order.
                Vector3 pos = BoardMechanic.Instance.boardVisualCreation.BoardCamera.boardCam.WorldToScreenPoint(tile.transform.position);
                yield return page.StartCoroutine(UIUtils.MoveObjectTo(container.gameObject, new Vector3(pos.x, pos.y, startPos.z), 0.5f));

                tile.StartEmission();
            }

            // Not awaited, so this return overlaps the tile changes below.
            page.StartCoroutine(UIUtils.MoveObjectTo(container.gameObject, startPos, 0.5f));

            // Do the tile changes
            if (animator != null)
                animator.SetInteger("PowerProgress", 1);

            // Same order as the visiting loop, so each emission started there stops here. The 0.1
            // second stagger means three growths take 0.3 seconds before the 3.5 second hold.
            foreach (BoardGrowthInfo growth in info)
            {
                BoardTile tile = BoardMechanic.Instance.boardVisualCreation.GetBoardTile(growth.row, growth.column);
                BoardMechanic.Instance.boardVisualCreation.UpdateTileType(growth.row, growth.column, growth.type); // Regular tile animation

                tile.StopEmission();
                tile.HighlightTile();
                tile.FadeBoardTileIn(0.4f);
                yield return new WaitForSeconds(0.1f);
            }

            yield return new WaitForSeconds(3.5f);

            // Return the combined bubbles
            page.StartCoroutine(UIUtils.MoveObjectToLocal(container.gameObject, startLocalPos, 0.5f));
            yield return new WaitForSeconds(0.25f);

            // Slide the main champ back on screen
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "HideChampContainer");
            yield return new PlayAndWaitForClampedAnimation(page.GetAnimator(), "RevealPlayerChamp");

            yield return new WaitForSeconds(0.25f);

            yield return new WaitForSeconds(0.25f);

            // The shadow fade runs alongside removal of the darken circle, and only the removal is
            // awaited.
            page.StartCoroutine(page.FadeInActivityShadow(0.5f));
            yield return page.StartCoroutine(BoardMechanic.Instance.boardVisualCreation.DeactivateDarkenCircle(0.7f));
        }
    }
}

/// <summary>
/// Waits until an animation with given name is no longer playing; prefer PlayAndWaitForClampedAnimation for idle animations
/// </summary>
public class PlayAndWaitForAnimation : CustomYieldInstruction
{
    /// <summary>
    /// Animator whose layer 0 state is checked on each poll.
    /// </summary>
    protected Animator animator;
    /// <summary>
    /// State name that counts as finished; it defaults to "idle".
    /// </summary>
    protected string idleName;
    /// <summary>
    /// Becomes true on the first poll that does not bail; until then the constructor's early-bail
    /// decision applies.
    /// </summary>
    protected bool initilized;

    /// <summary>
    /// Set when layer 0 was not in the idle state at construction. The animation is then not played
    /// and the wait ends at the first poll.
    /// </summary>
    protected bool earlyBail;

    public PlayAndWaitForAnimation(Animator _animator, string animationName) : this(_animator, animationName, "idle") { }
    /// <summary>
    /// Plays only from idle, so a request made while layer 0 is in another state plays nothing.
    /// </summary>
    public PlayAndWaitForAnimation(Animator _animator, string animationName, string idleAnimation)
    {
        animator = _animator;
        idleName = idleAnimation;

        if (!animator.GetCurrentAnimatorStateInfo(0).IsName(idleAnimation))
        {
            earlyBail = true;
        }
        else
        {
            animator.Play(animationName);
        }
    }

    protected bool CheckForEarlyBail()
    {
        if (!initilized)
        {
            if (earlyBail)
                return true;

            initilized = true;
        }
        return false;
    }

    public override bool keepWaiting
    {
        get
        {
            // The first poll returns true without looking at the state, giving the Animator a
            // frame to leave idle; the still-idle state would otherwise end the wait at once.
            // Later polls wait until layer 0 is back in the idle state.
            if (!initilized)
            {
                if (CheckForEarlyBail())
                    return false;

                return true;
            }

            return !animator.GetCurrentAnimatorStateInfo(0).IsName(idleName);
        }
    }
}

/// <summary>
/// Waits until a clamped animation has finished; use for idle transitions
/// </summary>
public class PlayAndWaitForClampedAnimation : PlayAndWaitForAnimation
{
    /// <summary>
    /// Set once the clamped clip has reached its end and idle was played; the next poll then ends
    /// the wait.
    /// </summary>
    bool clampHit;

    public PlayAndWaitForClampedAnimation(Animator animator, string animName) : this(animator, animName, "idle") { }
    public PlayAndWaitForClampedAnimation(Animator animator, string animName, string idle) : base(animator, animName, idle) { }

    /// <summary>
    /// Does not look for the idle state. The wait ends one poll after the current clip of layer 0
    /// reaches normalized time 1, provided its wrap mode is ClampForever. For any other wrap mode,
    /// or with no clip, this returns true on every poll.
    /// </summary>
    public override bool keepWaiting
    {
        get
        {
            if (CheckForEarlyBail())
                return false;

            if (clampHit)
                return false;

            // Check if the animation has reached the current end and clamp it if so
            AnimatorClipInfo[] info = animator.GetCurrentAnimatorClipInfo(0);
            if (info != null && info.Length > 0 && info[0].clip != null && info[0].clip.wrapMode == WrapMode.ClampForever)
            {
                float normalized = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                if (normalized >= 1f)
                {
                    // This poll still returns true after switching to idle; the next one sees
                    // clampHit and ends the wait.
                    animator.Play(idleName);
                    clampHit = true;
                }
            }

            return true;
        }
    }
}
