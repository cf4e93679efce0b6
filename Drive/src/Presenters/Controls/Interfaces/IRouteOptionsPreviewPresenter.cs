/*
 * Route options preview contract: refresh settings and save or load state through a caller's
 * dictionary.
 */
using System.Collections.Generic;

namespace Drive.Presenters.Controls.Interfaces
{
    public interface IRouteOptionsPreviewPresenter
    {
        void UpdateSettings();

        void SaveStateTo(IDictionary<string, object> state);

        void LoadStateFrom(IDictionary<string, object> state);
    }
}
