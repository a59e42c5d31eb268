namespace PlaceholderHttpHelper { class P {} }
