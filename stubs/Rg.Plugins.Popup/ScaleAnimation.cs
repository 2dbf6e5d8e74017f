// Stands in for Rg.Plugins.Popup's ScaleAnimation: scales, fades and moves a popup's content in and out, and fades its dimmed background.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    public class ScaleAnimation : IPopupAnimation
    {
        Color _background;

        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.SinOut;
        public Easing EasingOut { get; set; } = Easing.SinIn;
        public bool HasBackgroundAnimation { get; set; } = true;
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;
        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;

        public void Preparing(View content, PopupPage page)
        {
            if (HasBackgroundAnimation)
            {
                _background = page.BackgroundColor;
                page.BackgroundColor = _background.MultiplyAlpha(0);
            }
            if (content == null)
                return;
            content.Scale = ScaleIn;
            content.Opacity = 0;
            (content.TranslationX, content.TranslationY) = Offset(PositionIn, page);
        }

        public void Disposing(View content, PopupPage page)
        {
            if (HasBackgroundAnimation)
                page.BackgroundColor = _background;
            if (content == null)
                return;
            content.Scale = 1;
            content.Opacity = 1;
            content.TranslationX = content.TranslationY = 0;
        }

        public Task Appearing(View content, PopupPage page)
        {
            var background = HasBackgroundAnimation ? FadeBackground(page, 0, 1, DurationIn, EasingIn) : Task.CompletedTask;
            if (content == null)
                return background;
            return Task.WhenAll(background, content.ScaleTo(1, DurationIn, EasingIn), content.FadeTo(1, DurationIn, EasingIn),
                content.TranslateTo(0, 0, DurationIn, EasingIn));
        }

        public Task Disappearing(View content, PopupPage page)
        {
            if (HasBackgroundAnimation)
                _background = page.BackgroundColor;
            var background = HasBackgroundAnimation ? FadeBackground(page, 1, 0, DurationOut, EasingOut) : Task.CompletedTask;
            if (content == null)
                return background;
            var (x, y) = Offset(PositionOut, page);
            return Task.WhenAll(background, content.ScaleTo(ScaleOut, DurationOut, EasingOut), content.FadeTo(0, DurationOut, EasingOut),
                content.TranslateTo(x, y, DurationOut, EasingOut));
        }

        Task FadeBackground(PopupPage page, double from, double to, uint length, Easing easing)
        {
            var done = new TaskCompletionSource<bool>();
            var color = _background;
            page.Animate("PopupBackground", v => page.BackgroundColor = color.MultiplyAlpha(v), from, to, 16, length, easing,
                (v, cancelled) => done.TrySetResult(cancelled));
            return done.Task;
        }

        // Where the content starts from or goes to: just off the page's edge on that side.
        static (double, double) Offset(MoveAnimationOptions position, Page page)
        {
            switch (position)
            {
                case MoveAnimationOptions.Left: return (-page.Width, 0);
                case MoveAnimationOptions.Right: return (page.Width, 0);
                case MoveAnimationOptions.Top: return (0, -page.Height);
                case MoveAnimationOptions.Bottom: return (0, page.Height);
                default: return (0, 0);
            }
        }
    }
}
