// Stand-in for Febucci Text Animator for Unity (TypewriterComponent, TextAnimator_TMP, CharacterData):
// the typewriter reveals its TextMesh Pro text a few letters per frame through maxVisibleCharacters.
using System;
using System.Text.RegularExpressions;
using Febucci.TextAnimatorCore.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.TextAnimatorCore.Text
{
    /// <summary>The character that just became visible (the game reads none of its data).</summary>
    public struct CharacterData
    {
    }
}

namespace Febucci.TextAnimatorForUnity
{
    /// <summary>
    /// Animates a TextMesh Pro text: takes the text with its own effect tags (&lt;shake&gt;,
    /// &lt;wiggle&gt;...) and hands TextMesh Pro the text without them.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextAnimator_TMP : MonoBehaviour
    {
        static readonly Regex s_Tag = new Regex(@"<(/?)([^<>=\s/]+)[^<>]*>");

        /// <summary>Replaces the shown text at once; a typewriter keeps revealing from where it was.</summary>
        public void SwapText(string text)
        {
            TMP_Text target = GetComponent<TMP_Text>();
            if (target != null)
                target.text = StripEffectTags(text);
        }

        /// <summary>Removes the tags TextMesh Pro does not know (the animator's effects); its own stay.</summary>
        internal static string StripEffectTags(string text)
        {
            return s_Tag.Replace(text ?? string.Empty, match => TextTags.IsRichTextTag(match.Groups[2].Value) ? match.Value : string.Empty);
        }
    }

    /// <summary>Reveals the text of the TextMesh Pro component on its object letter by letter.</summary>
    [RequireComponent(typeof(TextAnimator_TMP))]
    public class TypewriterComponent : MonoBehaviour
    {
        /// <summary>Letters revealed per frame.</summary>
        const int LettersPerFrame = 3;

        public UnityEvent onTextShowed = new UnityEvent();

        public UnityEvent<CharacterData> onCharacterVisible = new UnityEvent<CharacterData>();

        [NonSerialized] bool _typing;
        [NonSerialized] int _shown;

        public TextAnimator_TMP TextAnimator => GetComponent<TextAnimator_TMP>();

        TMP_Text Target => GetComponent<TMP_Text>();

        /// <summary>Sets the text, hidden, and starts revealing it from the next frame.</summary>
        public void ShowText(string text)
        {
            TMP_Text target = Target;
            _shown = 0;
            _typing = true;
            target.maxVisibleCharacters = 0;
            TextAnimator.SwapText(text);
        }

        /// <summary>Shows the rest of the text at once and fires onTextShowed.</summary>
        public void SkipTypewriter()
        {
            if (!_typing)
                return;
            Reveal(TextTags.VisibleLength(Target.text), false);
        }

        /// <summary>Stops revealing; what is shown stays shown.</summary>
        public void StopShowingText() => _typing = false;

        void Update()
        {
            if (_typing)
                Reveal(Math.Min(_shown + LettersPerFrame, TextTags.VisibleLength(Target.text)), true);
        }

        /// <summary>
        /// Shows letters up to <paramref name="count"/> (typed ones fire onCharacterVisible each, a skip
        /// fires none); all shown ends the typing with onTextShowed.
        /// </summary>
        void Reveal(int count, bool typed)
        {
            TMP_Text target = Target;
            int total = TextTags.VisibleLength(target.text);
            while (_typing && _shown < count)
            {
                _shown++;
                target.maxVisibleCharacters = _shown;
                if (typed)
                    onCharacterVisible.Invoke(default);
            }
            if (_typing && _shown >= total)
            {
                _typing = false;
                target.maxVisibleCharacters = 99999;
                onTextShowed.Invoke();
            }
        }
    }
}
