/*
 * Plays a two-stage particle effect and reports its end through the callback given to the
 * constructor. start runs effectProcess; when that emitter stops, effectFinal is started, and when
 * the final emitter stops, both are stopped and the callback fires. If either stage fails to
 * start, the callback fires at once. isPlay is false whenever no stage is running, and both
 * emitters must be assigned before start.
 */
using Common;
using Common.Logger;

namespace Gui
{
    public class VisualProcessUpgrade
    {
        private static readonly Logger _log = Logger.@get(typeof(VisualProcessUpgrade));

        public ParticleEmitterWidget effectProcess;
        public ParticleEmitterWidget effectFinal;

        private bool _played = false;
        public bool isPlay
        {
            get { return _played; }
        }

        private System.Action _onEnd;

        public VisualProcessUpgrade(System.Action onEndPlay)
        {
            _onEnd = onEndPlay;
        }

        /// <summary>
        /// Запуск визуального эффекта
        /// </summary>
        public void start()
        {
            _played = effectProcess.StartEffectEx();

            if (_played)
            {
                // The listener is attached only after a successful start, and each stage detaches
                // it when that stage ends.
                effectProcess.Listener += this.onParticleEmitterEvent;
            }
            else
            {
                _log.Error("Can't start effect 'Process upgrade spell'");
                _onEnd();
            }
        }

        public void onParticleEmitterEvent(ParticleEmitterWidget theWidget, ParticleEmitterEvent theEvent)
        {
            // Only Stop events that arrive while the effect is playing advance the sequence.
            if (isPlay && theEvent == ParticleEmitterEvent.Stop)
            {
                if (theWidget == effectProcess)
                {
                    effectProcess.Loop = true;
                    effectProcess.Listener -= this.onParticleEmitterEvent;

                    _played = effectFinal.StartEffectEx();

                    if (_played)
                    {
                        effectFinal.Listener += this.onParticleEmitterEvent;
                    }
                    else
                    {
                        _log.Error("Can't start effect 'Final upgrade spell'");
                        _onEnd();
                    }
                }
                else if (theWidget == effectFinal)
                {
                    // isPlay turns false before the callback, so code called from it, and
                    // upgradeSpellAnswer afterwards, sees the effect as finished.
                    _played = false;
                    effectFinal.Listener -= this.onParticleEmitterEvent;

                    effectProcess.StopEffect();
                    effectFinal.StopEffect();
                    effectProcess.Loop = false;

                    _onEnd();
                }
            }
        }  // onParticleEmitterEvent()
    }  // class VisualProcessUpgrade
}
