using TMPro;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Responsável pela animação de balão em terceira pessoa.
    /// </summary>
    public class BaloonEffect : MonoBehaviour
    {
        /// <summary>
        /// Estrutura que contém os dados configuracionais da transição de balão. Esses dados podem ser configurados via inspector.
        /// </summary>
        [System.Serializable]
        public struct BaloonConfiguration
        {
            /// <summary>
            /// Seconds from the start of a transition until the scale snaps to its target; zero or
            /// less makes every step jump straight to the end value.
            /// </summary>
            public float CompletionTime;
            /// <summary>
            /// Looked up once in Configure, so FadeIn or FadeOut before Configure calls a null
            /// easing delegate.
            /// </summary>
            public DTEasingFunctions.Functions EaseKind;
        }

        /// <summary>
        /// Configuração que define as propriedades do balão.
        /// </summary>
        public BaloonConfiguration Configuration;
        /// <summary>
        /// Referência ao MaterialProperties do balão.
        /// </summary>
        public MaterialProperties BalloonMaterialProperties;
        /// <summary>
        /// Referência ao texto do balão.
        /// </summary>
        public TextMeshProUGUI Text;
        /// <summary>
        /// Referência à função de easing em vigor.
        /// </summary>
        private DTEasingFunctions.EasingFunc mEase;
        /// <summary>
        /// Referência à propriedade de cor do balão. Útil para que seja possível alterar a cor do balão.
        /// </summary>
        private MaterialProperties.MaterialProp mBalloonColorProp = null;
        /// <summary>
        /// Referência interna ao ObjectId da propriedade de cor do balão.
        /// </summary>
        private static ObjectId COLOR_PROPERTY_ID = new ObjectId("_color", ObjectId.Usage.Shader);
        /// <summary>
        /// Contador de tempo decorrido desde o início da transição.
        /// </summary>
        private float mTime = 0.0f;
        /// <summary>
        /// Comando que indica a transição em curso, se entrada ou saída.
        /// </summary>
        private enum Operation
        {
            FADE_IN,
            FADE_OUT
        }
        /// <summary>
        /// Defaults to FADE_IN, so an enabled component with no call yet still runs the grow-in
        /// step.
        /// </summary>
        Operation mCurrentOperation;
        /// <summary>
        /// Método callback chamado ao final da animação de entrada.
        /// </summary>
        ListenerMethod mOnTransitionInCompleted;
        /// <summary>
        /// Método callback chamado ao final da animação de saída.
        /// </summary>
        ListenerMethod mOnTransitionOutCompleted;

        /// <summary>
        /// Número em escala atualmente controlando o tamanho do balão. Vai de 0.0f (sumido) a 1.0f (tamanho cheio).
        /// </summary>
        private float m_currentScale;
        /// <summary>
        /// Referência interna ao rect transform do balão.
        /// </summary>
        private RectTransform m_rectTransform;

        /// <summary>
        /// Configura o balão com a cor específica, usada para ajudar tradução.
        /// </summary>
        /// <param name="color">Cor a ser aplicada no balão. Valores em RGBA, na escala 0..1.</param>
        public void Configure(Vector4 color)
        {
            // Must run before any transition starts, because both step methods call the cached
            // easing delegate.
            mEase = DTEasingFunctions.GetEasingFunction(Configuration.EaseKind);
            mBalloonColorProp = BalloonMaterialProperties.GetProperty(COLOR_PROPERTY_ID);
            // A missing color property only logs; the balloon still animates, just without the
            // requested tint.
            if (mBalloonColorProp == null)
            {
                Debug.LogError("Balloon ColorProps null!");
            }
            else
            {
                // Alpha is forced to 1 whatever the fourth component holds, so only RGB of the
                // argument is used.
                mBalloonColorProp.propValue = new Color(color.x, color.y, color.z, 1.0f);
            }
        }

        /// <summary>
        /// Dispara a transição in do balão.
        /// </summary>
        /// <param name="callback">Método callback a ser chamado quando a transição terminar. Obs: O método será descartado ao final da chamada.</param>
        public void FadeIn(ListenerMethod callback)
        {
            // Restarting the clock without touching m_currentScale lets a new fade start from
            // wherever the previous one left the size.
            mTime = 0.0f;
            mCurrentOperation = Operation.FADE_IN;
            this.enabled = true;
            // Replaces any earlier pending in-callback; only the latest caller is notified.
            mOnTransitionInCompleted = callback;
        }

        /// <summary>
        /// Dispara a transição out do balão.
        /// </summary>
        /// <param name="callback">Método callback a ser chamado quando a transição terminar. Obs: O método será descartado ao final da chamada.</param>
        public void FadeOut(ListenerMethod callback)
        {
            mTime = 0.0f;
            mCurrentOperation = Operation.FADE_OUT;
            this.enabled = true;
            mOnTransitionOutCompleted = callback;
        }

        /// <summary>
        /// Dispara a exibição completa do balão, sem transição.
        /// </summary>
        public void GotoFullScale()
        {
            m_currentScale = 1.0f;
            m_rectTransform.localScale = new Vector3(m_currentScale, m_currentScale, 1);
        }

        /// <summary>
        /// Ajusta o balão para a escala zero, sem transição.
        /// </summary>
        public void GotoZeroScale()
        {
            m_currentScale = 0.0f;
            m_rectTransform.localScale = new Vector3(m_currentScale, m_currentScale, 1);
        }

        /// <summary>
        /// Step de transição in do balão
        /// </summary>
        /// <returns>Retorna se animação finalizada.</returns>
        private bool StepTransitionIn()
        {
            // Reached only while time is inside the window; at or past it the scale is snapped so
            // easing never overshoots.
            if (mTime < Configuration.CompletionTime)
            {
                // Example: CompletionTime 0.5 and mTime 0.2 give factor 0.4.
                float factor = mTime / Configuration.CompletionTime;
                // The start value is the current scale, not a fixed 0, so each frame eases from
                // the last result toward 1.
                m_currentScale = mEase(m_currentScale, 1.0f, factor);
            }
            else
            {
                m_currentScale = 1.0f;
            }
            m_rectTransform.localScale = new Vector3(m_currentScale, m_currentScale, 1);
            // Strictly greater, so the frame where mTime equals CompletionTime draws full scale
            // but does not yet report completion.
            return mTime > Configuration.CompletionTime;
        }

        /// <summary>
        /// Step de transição out do balão
        /// </summary>
        /// <returns>Retorna se animação finalizada.</returns>
        private bool StepTransitionOut()
        {
            if (mTime < Configuration.CompletionTime)
            {
                float factor = mTime / Configuration.CompletionTime;
                // Same frame-to-frame easing as the in step, heading toward 0 from the current
                // size.
                m_currentScale = mEase(m_currentScale, 0.0f, factor);
            }
            else
            {
                m_currentScale = 0.0f;
            }
            m_rectTransform.localScale = new Vector3(m_currentScale, m_currentScale, 1);
            // Completion is reported one frame after the scale reaches exactly zero if mTime lands
            // on CompletionTime.
            return mTime > Configuration.CompletionTime;
        }

        /// <summary>
        /// Usado para referenciar posições e escalas do balão em algumas funções
        /// </summary>
        private void Awake()
        {
            // Every scale method writes through this reference, so none may be called before
            // Awake.
            m_rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            mTime += Time.deltaTime;
            bool ret = false;

            switch (mCurrentOperation)
            {
                case Operation.FADE_IN:
                    ret = StepTransitionIn();
                    // With no callback set, the component stays enabled and keeps re-snapping the
                    // scale every frame.
                    if (ret && mOnTransitionInCompleted != null)
                    {
                        Text.ForceMeshUpdate(); // Esse force é necessário pois o TMPro tem uma paradona q não te atualiza a malha do texto quando ele é desativado.
						// A sequência de ações é a seguinte: alterar a string do texto -> desativar o componente que mostra o texto -> ativar o compoente que mostra o texto.
						// A segunda etapa é onde o TMPro "recalcula incorretamente", só que aí a terceira etapa não recalcula nada pq o texto está inativo.
                        this.enabled = false;
                        mOnTransitionInCompleted();
                    }
                    break;
                case Operation.FADE_OUT:
                    ret = StepTransitionOut();
                    if (ret && mOnTransitionOutCompleted != null)
                    {
                        Text.ForceMeshUpdate();
                        // Disabled before the callback for the same reason as the fade-in branch.
                        this.enabled = false;
                        mOnTransitionOutCompleted();
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
