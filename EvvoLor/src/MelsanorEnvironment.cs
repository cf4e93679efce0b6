/*
 * Names the deployment environments a client can target, plus aliases that share their values.
 */
namespace EvvoLor
{
    public enum ScbeEnvironment
    {
        /// <summary>
        /// Because the error flag is false, use only raises a compiler warning.
        /// </summary>
        [System.ObsoleteAttribute("InternalTestingEnvironment has been deprecated. Please use ExternalTestingEnvironment.", false)]
        InternalTestingEnvironment,

        ExternalTestingEnvironment,
        ExternalStagingEnvironment,
        ExternalProductionEnvironment,
        /// <summary>
        /// QAEnvironment has no alias.
        /// </summary>
        QAEnvironment,

        /// <summary>
        /// Names the callers use for the deployments above.
        /// </summary>
        Production = ExternalProductionEnvironment,
        Staging = ExternalStagingEnvironment,
        Integration = ExternalTestingEnvironment
    };
}
