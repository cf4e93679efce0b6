/*
 * A handler is identified by scheme, action, noun and minor version, and its Handle turns a
 * dictionary of query parameters into a Uri.
 */
using CydeNo.Services;
using System;
using System.Collections.Generic;

namespace CydeNo.Navigation.Mapper.Protocol
{
    public interface IActionNounUriHandler
    {
        string Scheme { get; }
        string Action { get; }
        string Noun { get; }
        int MinorVersion { get; }

        Uri Handle(Dictionary<string, string> query);
    }
}
