namespace PlaceholderSQLiteHelper { class P {} }
