/*
 * Declares only a handler delegate that receives PlaceRecommendedEventArgs.
 */
using System;
using CydeNo.Services.Entities.Place;

namespace CydeNo.UIProcess.Events
{
    public delegate void RecommendationsHandler(Object sender, PlaceRecommendedEventArgs e);
}
