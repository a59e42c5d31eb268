/*
 * Exposes a pipeline's filters as an indexed IList of SoundFilter, with no setter.
 */
using System.Collections.Generic;

namespace WCClient.Controls.SoundCapture.Filters
{
    public interface ISoundFilterPipeline
    {
        IList<SoundFilter> Filters { get; }
    }
}
