namespace PlaceholderMSScriptControl { class P {} }
